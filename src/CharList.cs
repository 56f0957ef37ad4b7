/*
 * Holds a string's characters in an array and exposes the length and each indexed character boxed
 * as IComparable.
 */
using System;

/// <summary>
/// 以字元為單位的序列
/// </summary>
sealed class CharList : ILineSource
{
	private char[] chars;

	internal CharList( string text )
	{
		chars = text.ToCharArray();
	}

	public int Length()
	{
		return chars.Length;
	}

	public IComparable GetAsChar( int index )
	{
		return chars[index];
	}
}
