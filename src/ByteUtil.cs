/*
 * Hex-encodes byte arrays and compares them byte by byte. BytesEqual rejects arrays of unequal
 * length and then hands the whole range to SegmentsEqual, which throws on a null array and stops
 * at the first differing byte.
 */
using System;
using System.Text;

internal sealed class ByteUtil
{
	public ByteUtil()
	{
	}

	internal static string ToHexString(byte[] data)
	{
		StringBuilder builder=new StringBuilder();
		string hex;
		foreach (byte value in data)
		{
			hex=value.ToString(StringResources.LookupString(1782670493));
			if (hex.Length<2)
				hex=StringResources.LookupString(1782701009)+hex;
			builder.Append(hex);
		}
		return builder.ToString();
	}

	internal static bool BytesEqual(byte[] first, byte[] second)
	{
		// arrays of different length never match
		if (first.Length!=second.Length)
		{
			return false;
		}
		return SegmentsEqual(first, second, 0, 0, first.Length);
	}

	internal static bool SegmentsEqual(byte[] first, byte[] second, int firstStart, int secondStart, int count)
	{
		if (first==null)
		{
			throw new ArgumentNullException(StringResources.LookupString(1782619921));
		}
		if (second==null)
		{
			throw new ArgumentNullException(StringResources.LookupString(1782619916));
		}
		// Callers must keep each start plus count inside its array, or indexing throws; a count of
		// zero or less returns true without reading anything.
		for (int i=0; i<count; i++)
		{
			if (first[firstStart+i]!=second[secondStart+i])
			{
				return false;
			}
		}
		return true;
	}
}
