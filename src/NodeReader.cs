/*
 * Builds a DataValue from encoded bytes by peeking at the first character and letting the chosen
 * type parse the rest. Every overload funnels into Read(BinaryReader) and uses UTF-8 when no
 * encoding is given, and the encoding decides how the first character is decoded.
 */
using System.IO;
using System.Text;

/// <summary>
/// 建立物件的工廠
/// </summary>
static class NodeReader
{
	internal static DataValue Read( byte[] buffer )
	{
		using( MemoryStream binStream = new MemoryStream( buffer ) )
		{
			return Read( binStream, Encoding.UTF8 );
		}
	}

	internal static DataValue Read( byte[] buffer, Encoding encoding )
	{
		using( MemoryStream binStream = new MemoryStream( buffer ) )
		{
			return Read( binStream, encoding );
		}
	}

	internal static DataValue Read( byte[] buffer, int start, int length )
	{
		using( MemoryStream binStream = new MemoryStream( buffer, start, length ) )
		using( BinaryReader binReader = new BinaryReader( binStream, Encoding.UTF8 ) )
		{
			return Read( binReader );
		}
	}

	internal static DataValue Read( byte[] buffer, int start, int length, Encoding encoding )
	{
		using( MemoryStream binStream = new MemoryStream( buffer, start, length ) )
		using( BinaryReader binReader = new BinaryReader( binStream, encoding ) )
		{
			return Read( binReader );
		}
	}

	internal static DataValue Read( Stream stream )
	{
		// Disposing the BinaryReader also closes the stream the caller passed in.
		using( BinaryReader binReader = new BinaryReader( stream, Encoding.UTF8 ) )
		{
			return Read( binReader );
		}
	}

	internal static DataValue Read( Stream stream, Encoding encoding )
	{
		using( BinaryReader binReader = new BinaryReader( stream, encoding ) )
		{
			return Read( binReader );
		}
	}

	internal static DataValue Read( BinaryReader binReader )
	{
		DataValue obj;
		switch( (char)binReader.PeekChar() )
		{
			case 'i':
				obj = new LongValue();
				break;

			case 'd':
				obj = new SerializableDictionary();
				break;

			case 'l':
				obj = new NodeList();
				break;

			case '0':
			case '1':
			case '2':
			case '3':
			case '4':
			case '5':
			case '6':
			case '7':
			case '8':
			case '9':
				obj = new SortKey();
				break;

			default:
				throw new ParseException( "沒有這個型態" );
		}

		obj.Parse( binReader );
		return obj;
	}
}
