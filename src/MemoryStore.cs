/*
 * Cleans names into relative '/'-separated paths for a store, optionally cutting a lowercased
 * base-path prefix first. TransformName does the cleanup and replaces invalid characters with '_',
 * and NormalizeDirectoryPath adds a trailing '/' and rejects empty results. The static checks test
 * raw paths against the same character tables, which the static constructor builds once.
 */
using System;
using System.IO;
using System.Text;

/// <summary>
/// 整理以 '/' 分隔的路徑名稱
/// </summary>
sealed class MemoryStore : IStore
{
	private string basePath;
	/// <summary>
	/// Platform-invalid path characters plus '?', '*', a backslash and ':'; invalidFilterChars adds
	/// only '?' and '*'.
	/// </summary>
	private static readonly char[] invalidPathChars;
	private static readonly char[] invalidFilterChars;

	internal MemoryStore()
	{
	}

	internal MemoryStore( string basePath )
	{
		SetBasePath( basePath );
	}

	static MemoryStore()
	{
		char[] pathChars = Path.GetInvalidPathChars();
		int size = pathChars.Length + 2;
		invalidFilterChars = new char[size];
		Array.Copy( pathChars, 0, invalidFilterChars, 0, pathChars.Length );
		invalidFilterChars[size-1] = '*';
		invalidFilterChars[size-2] = '?';

		size = pathChars.Length + 4;
		invalidPathChars = new char[size];
		Array.Copy( pathChars, 0, invalidPathChars, 0, pathChars.Length );
		invalidPathChars[size-1] = ':';
		invalidPathChars[size-2] = '\\';
		invalidPathChars[size-3] = '*';
		invalidPathChars[size-4] = '?';
	}

	public string NormalizeDirectoryPath( string name )
	{
		name = TransformName( name );
		if( name.Length > 0 )
		{
			if( !name.EndsWith( "/" ) )
				name += "/";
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
			string lowerName = name.ToLower();
			// Strips basePath only when the case-insensitive prefix ends at a boundary: with base
			// 'docs', 'Docs/a.txt' becomes 'a.txt' after the leading slash is trimmed, but
			// 'docsx/a' is kept.
			if( basePath != null && lowerName.IndexOf( basePath ) == 0 &&
				( lowerName.Length == basePath.Length || basePath.EndsWith( "/" ) || basePath.EndsWith( "\\" ) ||
				  lowerName[basePath.Length] == '/' || lowerName[basePath.Length] == '\\' ) )
				name = name.Substring( basePath.Length );

			name = name.Replace( "\\", "/" );
			name = PathUtil.RemovePathRoot( name );

			while( name.Length > 0 && name[0] == '/' )
				name = name.Remove( 0, 1 );
			while( name.Length > 0 && name[name.Length-1] == '/' )
				name = name.Remove( name.Length-1, 1 );

			// Collapses doubled slashes one at a time until none remain.
			for( int index = name.IndexOf( "//" ); index >= 0; index = name.IndexOf( "//" ) )
				name = name.Remove( index, 1 );

			name = ReplaceInvalidChars( name, '_' );
		}
		else
		{
			name = string.Empty;
		}
		return name;
	}

	internal string GetBasePath()
	{
		return basePath;
	}

	internal void SetBasePath( string path )
	{
		basePath = path;
		// Lowercased when stored, so TransformName can compare it against the lowercased name.
		if( basePath != null )
			basePath = basePath.ToLower();
	}

	private static string ReplaceInvalidChars( string name, char replacement )
	{
		int index = name.IndexOfAny( invalidPathChars );
		if( index >= 0 )
		{
			StringBuilder sBuilder = new StringBuilder( name );
			while( index >= 0 )
			{
				sBuilder[index] = replacement;
				if( index >= name.Length )
					index = -1;
				else
					index = name.IndexOfAny( invalidPathChars, index + 1 );
			}
			name = sBuilder.ToString();
		}

		// The limit here is 65535 characters, far above the 260 used for file names.
		if( name.Length > 65535 )
			throw new PathTooLongException();

		return name;
	}

	internal static bool IsPathValid( string path, bool isFilter )
	{
		bool valid = path != null;
		if( valid )
		{
			// Filter mode allows ':' and backslashes; path mode rejects them and also rejects a
			// leading '/'.
			if( isFilter )
				valid = path.IndexOfAny( invalidFilterChars ) < 0;
			else
				valid = path.IndexOfAny( invalidPathChars ) < 0 && path.IndexOf( '/' ) != 0;
		}
		return valid;
	}

	internal static bool IsSafePath( string path )
	{
		return path != null && path.IndexOfAny( invalidPathChars ) < 0 && path.IndexOf( '/' ) != 0;
	}
}
