/*
 * Cleans file names into relative backslash-separated paths and, when a base folder is set,
 * anchors them under it. SanitizeFileName cleans the text, TransformName optionally keeps only the
 * file name and joins the result with the base folder, and NormalizeFileName rejects empty
 * results. The invalidChars table is built once by the static constructor and is used both for
 * sanitizing and by SetReplacementChar.
 */
using System;
using System.IO;
using System.Text;

/// <summary>
/// 整理檔案名稱並組成完整路徑
/// </summary>
sealed class FileNamePathBuilder : IStore
{
	private string fullPath;
	private bool fileNameOnly;
	private static readonly char[] invalidChars;
	private char replacementChar = '_';

	internal FileNamePathBuilder( string path )
	{
		if( path == null )
			throw new ArgumentNullException( "path", "Path cannot be null." );
		SetFullPath( path );
	}

	internal FileNamePathBuilder()
	{
	}

	static FileNamePathBuilder()
	{
		char[] pathChars = Path.GetInvalidPathChars();
		int size = pathChars.Length + 3;
		invalidChars = new char[size];
		Array.Copy( pathChars, 0, invalidChars, 0, pathChars.Length );
		invalidChars[size-1] = '*';
		invalidChars[size-2] = '?';
		invalidChars[size-3] = ':';
	}

	internal string GetFullPath()
	{
		return fullPath;
	}

	internal void SetFullPath( string path )
	{
		if( path == null )
			throw new ArgumentNullException( "path" );
		// Stored already resolved to an absolute path, which IsWithinFullPath relies on when it
		// compares prefixes.
		fullPath = Path.GetFullPath( path );
	}

	internal bool IsFileNameOnly()
	{
		return fileNameOnly;
	}

	internal void SetFileNameOnly( bool value )
	{
		fileNameOnly = value;
	}

	public string NormalizeFileName( string name )
	{
		name = TransformName( name );
		if( name.Length > 0 )
		{
			while( name.EndsWith( "\\" ) )
				name = name.Remove( name.Length-1, 1 );
		}
		else
		{
			throw new InvalidModeException( "The name is empty." );
		}
		return name;
	}

	public string TransformName( string name )
	{
		if( name != null )
		{
			name = SanitizeFileName( name, replacementChar );
			// Path.GetFileName keeps only the text after the last separator, so 'a\b\c.txt'
			// becomes 'c.txt'.
			if( fileNameOnly )
				name = Path.GetFileName( name );
			if( fullPath != null )
			{
				name = Path.Combine( fullPath, name );
				// GetFullPath in IsWithinFullPath resolves segments such as '..', which sanitizing
				// leaves in place, so a name like 'x\..\..\y' is rejected.
				if( !IsWithinFullPath( name ) )
					throw new ArgumentException( "The name resolves outside the full path.", "name" );
			}
		}
		else
		{
			name = string.Empty;
		}
		return name;
	}

	private bool IsWithinFullPath( string path )
	{
		char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
		string resolved = Path.GetFullPath( path ).TrimEnd( separators );
		string root = fullPath.TrimEnd( separators );
		// Case-insensitive match on the resolved path; appending a separator before the prefix
		// test stops 'C:\data2' from passing as inside 'C:\data'.
		return string.Equals( resolved, root, StringComparison.OrdinalIgnoreCase )
			|| resolved.StartsWith( root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase );
	}

	internal static bool IsValidFileName( string name )
	{
		// Valid only when the name is non-null, at most 260 characters long and left unchanged by
		// sanitizing with '_'.
		return name != null && name.Length <= 260 && string.Compare( name, SanitizeFileName( name, '_' ) ) == 0;
	}

	internal static string SanitizeFileName( string name, char replacement )
	{
		if( name == null )
			throw new ArgumentNullException( "name" );

		// Forward slashes become backslashes first, so the trimming and collapsing below handle
		// both separator styles.
		name = PathUtil.RemovePathRoot( name.Replace( "/", "\\" ) );

		while( name.Length > 0 && name[0] == '\\' )
			name = name.Remove( 0, 1 );
		while( name.Length > 0 && name[name.Length-1] == '\\' )
			name = name.Remove( name.Length-1, 1 );

		// Each pass drops one backslash of a doubled pair, so a run of three backslashes shrinks
		// to one after two passes.
		int index = name.IndexOf( "\\\\" );
		for( ; index >= 0; index = name.IndexOf( "\\\\" ) )
			name = name.Remove( index, 1 );

		index = name.IndexOfAny( invalidChars );
		if( index >= 0 )
		{
			StringBuilder sBuilder = new StringBuilder( name );
			while( index >= 0 )
			{
				sBuilder[index] = replacement;
				if( index >= name.Length )
					index = -1;
				else
					index = name.IndexOfAny( invalidChars, index + 1 );
			}
			name = sBuilder.ToString();
		}

		if( name.Length > 260 )
			throw new PathTooLongException();

		return name;
	}

	internal char GetReplacementChar()
	{
		return replacementChar;
	}

	internal void SetReplacementChar( char value )
	{
		// Rejects any character from the invalid set and both separators, so replacing characters
		// in SanitizeFileName can never bring one of them back.
		for( int i=0; i<invalidChars.Length; i++ )
		{
			if( invalidChars[i] == value )
				throw new ArgumentException( "Invalid replacement character." );
		}
		if( value == '\\' || value == '/' )
			throw new ArgumentException( "The replacement character cannot be a path separator." );
		replacementChar = value;
	}
}
