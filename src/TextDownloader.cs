/*
 * Background job that downloads the text at the source address as UTF-8. Run sets the inherited
 * state to running, then to ended on success, or to error after showing the failure message and
 * source. GetDownloadedText is meaningful only after a successful Run.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Text;

internal sealed class TextDownloader : BackgroundJob
{
	private string source;
	private string downloadedText;
	
	internal TextDownloader(string source)
	{
		this.source=source;
	}

	internal string GetDownloadedText()
	{
		return downloadedText;
	}
		
	internal override void Run()
	{
		state=TaskState.running;
		WebClient webClient=null;
		StreamReader sr=null;
		System.IO.Stream streamM=null;
		try
		{
			webClient=new WebClient();
			streamM=webClient.OpenRead(source);
			sr=new StreamReader(streamM, Encoding.UTF8);
			downloadedText=sr.ReadToEnd();
			state=TaskState.ended;
		}
		catch (Exception wex)
		{
			state=TaskState.error;
			MessageBox.Show(StringResources.LookupString(1782676797) + wex.Message + StringResources.LookupString(1782676779) + source);
		}
      finally
      {
      	// Each cleanup call has its own empty catch, so a null left by an early failure cannot
      	// escape Run or skip the later steps.
      	try
      	{ streamM.Close(); }
      	catch(Exception )
      	{
      	}
      	try
      	{ streamM.Close(); }
      	catch(Exception )
      	{
      	}
			try
			{ webClient.Dispose();}      	
      	catch(Exception )
      	{
      	}
      }			

	}
}
