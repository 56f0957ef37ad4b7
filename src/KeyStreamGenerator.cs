/*
 * Keeps three 32-bit keys that Seed loads from 12 bytes, Mix advances by one byte and NextByte
 * turns into one output byte; Seed must run before the others, since keys is null until then.
 */
using System;

internal class KeyStreamGenerator
{
	private uint[] keys;

	public KeyStreamGenerator()
	{
	}

	protected byte NextByte()
	{
		uint temp;

		temp = (keys[2] | (uint)0x02) & 0xFFFF;
		// Uses the low 16 bits with bit 1 set: keys[2]=0x100 gives 0x102*0x103=0x10506, shifted to
		// 0x105 and kept as 0x05.
		return (byte)((temp * (temp ^ (uint)0x01)) >> 8);
	}

	protected void Seed(byte[] pos)
	{
		if (pos == null)
			throw new ArgumentNullException(StringResources.LookupString(1782674466));

		if (pos.Length != 12)
			throw new InvalidOperationException(StringResources.LookupString(1782674448));

		keys = new uint[3];
		// Little-endian: bytes 01 02 03 04 give 0x04030201.
		keys[0] = (((uint)pos[3] << 24) | ((uint)pos[2] << 16) | ((uint)pos[1] << 8) | ((uint)pos[0]));
		keys[1] = (((uint)pos[7] << 24) | ((uint)pos[6] << 16) | ((uint)pos[5] << 8) | ((uint)pos[4]));
		keys[2] = (((uint)pos[11] << 24) | ((uint)pos[10] << 16) | ((uint)pos[9] << 8) | ((uint)pos[8]));
	}

	protected void Mix(byte c)
	{
		keys[0] = Crc32Calculator.Update(keys[0], c);
		keys[1] += (byte)keys[0];
		keys[1] = keys[1] * 0x08088405 + 1;
		keys[2] = Crc32Calculator.Update(keys[2], (byte)(keys[1] >> 24));
	}

	protected void Reset()
	{
		keys[0] = 0x00000000;
		keys[1] = 0x00000000;
		keys[2] = 0x00000000;
	}
}
