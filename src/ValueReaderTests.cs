/*
 * NUnit tests that build an archive from a small folder tree and check what reading it back
 * returns. Before every test, SetUp writes three 1.txt files under a TestData folder beside the
 * test assembly. It then has a Converter write the archive 'new', records the computed size and
 * loads the archive into the shared archive field. Each test compares one piece of loaded
 * metadata, or one entry, with the files on disk.
 */
using System;
using System.IO;
using System.Text;
using NUnit;
using NUnit.Framework;

/// <summary>
/// 測試封存檔的建立與讀取
/// </summary>
[TestFixture]
sealed class ValueReaderTests
{
	/// <summary>
	/// Size predicted by the Converter, compared with the real file length in VerifyFileSize.
	/// </summary>
	private int archive_size;

	/// <summary>
	/// Created once per fixture instance; SetUp reloads the same object before each test.
	/// </summary>
	private Archive archive = new Archive();

	/// <summary>
	/// 獲得測試的根資料夾根路徑。
	/// </summary>
	internal string GetWorkDirectory()
	{
		string str = GetType().Assembly.Location;
		// Drops the assembly file name and keeps its folder.
		str = str.Remove( str.LastIndexOf( Path.DirectorySeparatorChar ) );
		str = str + Path.DirectorySeparatorChar + "TestData";

		return str;
	}

	private void createDirectoryAndFiles()
	{
		Directory.CreateDirectory( GetWorkDirectory() );
		Directory.CreateDirectory( GetWorkDirectory() + Path.DirectorySeparatorChar + "data" );
		Directory.CreateDirectory( GetWorkDirectory() + Path.DirectorySeparatorChar + "ndb" );
		Directory.CreateDirectory( GetWorkDirectory() + Path.DirectorySeparatorChar + "pic" );

		string data = "A";
		writeFile(GetWorkDirectory() + Path.DirectorySeparatorChar + "data" + Path.DirectorySeparatorChar + "1.txt", data);
		writeFile(GetWorkDirectory() + Path.DirectorySeparatorChar + "ndb" + Path.DirectorySeparatorChar + "1.txt", data);

		StringBuilder sBuilder = new StringBuilder();
		// 2000 lines of 'A' plus CRLF make 6000 characters, larger than the 4096 chunk size set in
		// SetUp.
		for( int i=0; i<2000; i++ )
		{
			sBuilder.Append( data );
			sBuilder.Append( "\r\n" );
		}

		writeFile(GetWorkDirectory() + Path.DirectorySeparatorChar + "pic" + Path.DirectorySeparatorChar + "1.txt", sBuilder.ToString());				
	}
	private void writeFile(string file, string data)
	{
		// StreamWriter's default UTF-8 encoding writes no byte-order mark, so each one-letter file
		// is one byte long.
		using (StreamWriter outfile = new StreamWriter( file ))
		{
			outfile.Write( data );
		}						
	}
	/// <summary>
	/// 建立測試用的封存檔
	/// </summary>
	[SetUp]
	public void SetUp()
	{
		System.Diagnostics.Debug.Listeners.Add( new System.Diagnostics.TextWriterTraceListener( System.Console.Out ) );
		
		// 在 /testdata 底下建立資料夾與檔案
		createDirectoryAndFiles();
		Converter converter = new Converter();
		converter.AddFileName( "apple.txt" );
		converter.SetComment( "Text" );
		converter.SetDescription( "FileManager" );
		converter.SetChunkSize( 4096 );
		converter.SetSourcePath( GetWorkDirectory() );
		converter.SetTimestampEnabled( true );
		// The relative name 'new' puts the archive in the current working directory, where Load
		// and VerifyFileSize also look for it.
		converter.WriteArchive( "new", true );
		archive_size = converter.ComputeArchiveSize();

		archive.Load( "new" );
	}
	/// <summary>
	/// 測試名稱
	/// </summary>
	[Test]
	public void VerifyName()
	{
		Assert.AreEqual( "FileManager", archive.GetDescription(), "測試1" );
	}
	/// <summary>
	/// 測試文字
	/// </summary>
	[Test]
	public void VerifyText()
	{
		Console.WriteLine( archive.GetComment() );
		Assert.AreEqual( "Text", archive.GetComment(), "測試2" );
	}
	/// <summary>
	/// 測試第一個
	/// </summary>
	[Test]
	public void VerifyFirstItem()
	{
		Assert.AreEqual( "apple.txt", archive.GetFileNames()[0], "測試3" );
	}
	/// <summary>
	/// 測試檔案數量
	/// </summary>
	[Test]
	public void VerifyCount()
	{
		// Expects one entry per created file.
		Assert.AreEqual( archive.GetEntries().Length, 3, "測試4" );
	}
	/// <summary>
	/// 測試第一個檔案
	/// </summary>
	[Test]
	public void VerifyFirstFile()
	{
		// The index-based tests expect entries in the order data, ndb, pic, with names relative to
		// the work directory.
		ArchiveEntry file_info = archive.GetEntries()[0];
		FileInfo fi = new FileInfo(GetWorkDirectory() + Path.DirectorySeparatorChar + "data" + Path.DirectorySeparatorChar + "1.txt");
		Assert.AreEqual( file_info.GetLength(), fi.Length, "測試5" );
		Assert.AreEqual( file_info.GetName(), "data" + Path.DirectorySeparatorChar + "1.txt", "測試6" );
	}
	/// <summary>
	/// 測試第二個檔案
	/// </summary>
	[Test]
	public void VerifySecondFile()
	{
		ArchiveEntry file_info = archive.GetEntries()[1];
		FileInfo fi = new FileInfo(GetWorkDirectory() + Path.DirectorySeparatorChar + "ndb" + Path.DirectorySeparatorChar + "1.txt");
		Assert.AreEqual( file_info.GetLength(), fi.Length, "測試5" );
		Assert.AreEqual( file_info.GetName(), "ndb" + Path.DirectorySeparatorChar + "1.txt", "測試6" );
	}
	/// <summary>
	/// 測試第三個檔案
	/// </summary>
	[Test]
	public void VerifyThirdFile()
	{
		ArchiveEntry file_info = archive.GetEntries()[2];
		FileInfo fi = new FileInfo(GetWorkDirectory() + Path.DirectorySeparatorChar + "pic" + Path.DirectorySeparatorChar + "1.txt");
		Assert.AreEqual( file_info.GetLength(), fi.Length, "測試5" );
		Assert.AreEqual( file_info.GetName(), "pic" + Path.DirectorySeparatorChar + "1.txt", "測試6" );
	}
	/// <summary>
	/// 測試檔案，是否能取得正確大小
	/// </summary>
	[Test]
	public void VerifyFileSize()
	{
		FileInfo fi = new FileInfo( "new" );
		Assert.AreEqual( fi.Length, (long)archive_size, "測試7" );
	}
	/// <summary>
	/// 顯示測試資料夾
	/// </summary>
	[TearDown]
	public void TearDown()
	{
		// Only prints the folder path; the created folders and files stay on disk between tests.
		Console.WriteLine( "testdirectory: " + GetWorkDirectory() );
	}
}
