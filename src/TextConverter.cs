/*
 * Spells numbers in Chinese numerals and rewrites the digit runs inside text with those words.
 * TranslateNumber builds the words recursively with '虛' as a join marker, and ToWords(int) turns
 * each run of markers into a single space and trims. ToWords(double) spells the integer part, then
 * each decimal digit. ReplaceNumbers scans for runs of digits, '.', '-' and ',' and replaces each
 * parsed run with its words.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;

/// <summary>
/// 數字轉字串
/// </summary>
sealed class TextConverter
{
	#region For Double
	/// <summary>
	/// 將double用中文轉換
	/// </summary>
	internal static string ToWords( double num )
	{
		string sNum = num.ToString();
		int index = sNum.IndexOf( "." );
		if( index >= 0 )
		{
			string sDecimal = sNum.Substring( index+1 );
			// The integer cast drops the sign for values between -1 and 0, so the sign is added
			// here; for example, -0.5 gets a leading '負'.
			StringBuilder sRet = new StringBuilder( ( num < 0 && (int)num == 0 ? "負" : "" ) + ToWords( (int)num ) );

			sRet.Append( "點" );
			for( int i=0; i<sDecimal.Length; i++ )
			{
				// Each decimal digit is spelled alone, so 3.25 yields '三點二 五'.
				sRet.Append( ToWords( int.Parse( sDecimal.Substring(i, 1) ) ) ).Append( " " );
			}
			return sRet.ToString().Trim();
		}
		else
		{
			return ToWords( (int)num );
		}
	}

	internal static string ToWords( int num )
	{
		string numberString = TranslateNumber(num);
		// For example, 123 becomes '一百虛二十 三 ' and then '一百 二十 三' after replacement and trimming.
		Regex fixupRegex = new Regex( "(虛)+" );
		numberString = fixupRegex.Replace( numberString, " " );
		return numberString.Trim();
	}


	private static string TranslateNumber( int number )
	{
		// Negating int.MinValue overflows, so it is split into 2 and 147483648 before negating.
		if( number == int.MinValue )
			return "負" + TranslateNumber( -(number / 1000000000) ) + "十億虛" + TranslateNumber( -(number % 1000000000) );
		if( number < 0 )
			return "負" + TranslateNumber( -number );
		// Zero gives an empty string, so a zero remainder adds nothing to the caller's words.
		if( number == 0 )
			return "";
		if( number <= 19 )
			return new string[]
				{
					"一","二","三","四","五","六","七","八","九",
					"十","十一","十二","十三","十四","十五","十六","十七","十八","十九"
				}[ number - 1 ] + " ";

		if( number <= 99 )
			return new string[]
				{
					"二十","三十","四十","五十","六十","七十","八十","九十"
				}[ number / 10 - 2 ] + " " + TranslateNumber( number % 10 );

		if( number <= 199 )
			return "一百虛" + TranslateNumber( number % 100 );

		if( number <= 999 )
			return TranslateNumber( number / 100 ) + "百虛" + TranslateNumber( number % 100 );

		if( number <= 1999 )
			return "一千虛" + TranslateNumber( number % 1000 );

		if( number <= 999999 )
			return TranslateNumber( number / 1000 ) + "千虛" + TranslateNumber( number % 1000 );

		if( number <= 1999999 )
			return "一百萬虛" + TranslateNumber( number % 1000000 );

		if( number <= 999999999 )
			return TranslateNumber( number / 1000000 ) + "百萬虛" + TranslateNumber( number % 1000000 );

		if( number <= 1999999999 )
			return "十億虛" + TranslateNumber( number % 1000000000 );

		return TranslateNumber( number / 1000000000 ) + "十億虛" + TranslateNumber( number % 1000000000 );
	}

	#endregion

	#region For String

	internal static bool IsNumericPart( char ch )
	{
		return ( System.Char.IsDigit( ch ) || ch == '.' || ch == '-' || ch== ',') ? true : false;
	}

	/// <summary>
	/// 將文章中的數字做出來
	/// </summary>
	internal static string ReplaceNumbers( string source )
	{
		if( source == null ) return null;

		StringBuilder sBuilder = new StringBuilder( source );
		for( int i=0; i<sBuilder.Length; i++ )
		{
			if( IsNumericPart( sBuilder[i] ) )
			{
				int pos = i+1 ;
				for( ; pos<sBuilder.Length; pos++ )
				{
					if( !IsNumericPart( sBuilder[pos] ) )	break;
				}
				string content ;
				int next;
				// A trailing '.', '-' or ',' is left out of the run and stays in the text, so
				// '12.' converts only '12'.
				char pointChar = sBuilder[pos-1]; 
				if( !System.Char.IsDigit( pointChar ) )
				{
					content = sBuilder.ToString().Substring(i, pos-i-1);
					next = pos-2;
				}
				else
				{
					content = sBuilder.ToString().Substring(i, pos-i);
					next = pos-1;
				}
					

				if( content.Length == 0 ) continue ;
				if( content.Length == 1 && !System.Char.IsDigit( content[0] ) ) continue ;
				string data;
				try
				{
					double value = double.Parse( content );
					// Whole values go through the int overload, so no '點' part appears.
					if( value == (int)value ) 
					{
						int ivalue = (int)value;
						data = TextConverter.ToWords( ivalue );
					}
					else
						data = TextConverter.ToWords( value );
					LogWriter.WriteLog( "double数字转换：" + content );
				}
				catch( System.FormatException )
				{
					LogWriter.WriteLog( "FormatException" + content );

					// Runs that fail to parse, such as '1-2', are spelled digit by digit with
					// other characters kept, giving ' 一 -二 '.
					StringBuilder sTemp = new StringBuilder( 20 );
					sTemp.Append( " " );
					for( int pp=0; pp<content.Length; pp++)
					{
						if( System.Char.IsDigit( content[pp] ) )
						{
							int a = int.Parse( content.Substring( pp, 1 ) ) ;
							sTemp.Append( TextConverter.ToWords( a ) ).Append( " " );			
						}
						else
							sTemp.Append( content[pp] );
					}
					data = sTemp.ToString();
				}

				sBuilder.Remove( i, next-i+1 );
				sBuilder.Insert( i, data );

				// Moves past the inserted words, so the loop's increment lands on the first
				// character after them.
				i = i + data.Length - 1;
			}
		}
		return sBuilder.ToString();
	}

	#endregion
}
