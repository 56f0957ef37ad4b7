using System;

/// <summary>
/// <para>
/// This class can compute a Adler-32 checksum.
/// </para>
/// </summary>
internal sealed class Adler32Checksum : Checksum
{
	/// <summary>
	/// Both Adler-32 sums are packed in one value: s2 in the high 16 bits, s1 in the low 16 bits.
	/// </summary>
	private uint checksum;

	internal Adler32Checksum()
	{
		Reset();
	}

	/// <summary>
	/// Returns the Adler32 data checksum computed so far.
	/// </summary>
	public long Value{
	  get { 
	    return checksum;
	  }
	}


	/// <summary>
	/// Resets the Adler32 checksum to the initial value.
	/// </summary>
	public void Reset() {
		// Adler-32 starts with s1 = 1 and s2 = 0, so an empty input gives a checksum of 1.
		checksum = 1;
	}

	/// <summary>
	/// Updates the checksum with the byte b.
	/// </summary>
	/// 
	/// <param name="bval">
	/// the data value to add. The high byte of the int is ignored.
	/// </param>
	public void Update(int bval) {
		/* We could make a length 1 byte array and call update again, but I
		* would rather not have that overhead
		*/
		uint s1 = checksum & 0xFFFF;
		uint s2 = checksum >> 16;

		// Only the low byte counts. From the reset value, Update(0x41) gives s1 = 1 + 65 = 66 and
		// s2 = 66, so the checksum becomes 0x00420042.
		s1 = (s1 + ((uint)bval & 0xFF)) % 65521; 
		s2 = (s1 + s2) % 65521;

		checksum = (s2 << 16) + s1;
	}

	/// <summary>
	/// Updates the checksum with the bytes taken from the array.
	/// </summary>
	/// <param name="buffer">
	/// buffer an array of bytes
	/// </param>
	public void Update(byte[] buffer) {
		if (buffer == null)
		{
			throw new ArgumentNullException("buffer");
		}
		Update(buffer, 0, buffer.Length);
	}

	/// <summary>
	/// Update the checksum with the bytes taken from the array.
	/// </summary>
	/// <param name="buffer">
	/// an array of bytes
	/// </param>
	/// <param name="offset">
	/// the start of the data used for this update
	/// </param>
	/// <param name="count">
	/// the number of bytes to use for this update
	/// </param>
	public void Update(byte[] buffer, int offset, int count) {
		if (buffer == null) {
			throw new ArgumentNullException("buffer");
		}
		
		if (offset < 0) {
			throw new ArgumentOutOfRangeException("offset", "cannot be negative");
		}
		
		if (count < 0) {
			throw new ArgumentOutOfRangeException("count", "cannot be negative");
		}
		
		// An empty buffer, or an offset equal to its length, is rejected here even when count is
		// 0.
		if (offset >= buffer.Length) {
			throw new ArgumentOutOfRangeException("offset", "not a valid index into buffer");
		}
		
		if (offset + count > buffer.Length) {
			throw new ArgumentOutOfRangeException("count", "exceeds buffer size");
		}
		
		uint s1 = checksum & 0xFFFF;
		uint s2 = checksum >> 16;
	    
		// Reduce modulo 65521 only after each block of at most 3800 bytes, so the uint sums stay
		// below overflow and the inner loop has no division.
		while (count > 0) {
			// We can defer the modulo operation:
			// s1 maximally grows from 65521 to 65521 + 255 * 3800
			// s2 maximally grows by 3800 * median(s1) = 2090079800 < 2^31
			int n = 3800;
			if (n > count) {
				n = count;
			}
			count -= n;
			while (--n >= 0) {
				s1 = s1 + (uint)(buffer[offset++] & 0xff);
				s2 = s2 + s1;
			}
			s1 %= 65521;
			s2 %= 65521;
		}
		// Both sums are below 65521 here, so OR and add give the same packed value.
		checksum = (s2 << 16) | s1;
	}
}
