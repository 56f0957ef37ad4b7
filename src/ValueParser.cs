/*
 * Looks up a word's meaning by fetching a web page for it and cutting out the text between fixed
 * markers. Any failure, from the request to a missing marker, gives false with an empty meaning,
 * and a thrown exception is logged.
 */
using System;
using System.IO;
using System.Text;
using System.Net;

internal sealed class ValueParser
{
	public ValueParser()
	{
	}

	internal static bool TryLookup(string word, out string meaning)
	{
		bool hasCapital;

		// word must not be null; words of three characters or fewer are not looked up.
		if(word.Length <= 3)
		{
			meaning = string.Empty;
			return false;
		}

		hasCapital = true;

		foreach(char c in word)
		{
			if(char.IsLower(c))
			{
				hasCapital = false;
				break;
			}
		}

		// Skips words with no lowercase letter, such as "NASA" or "1234"; "Nasa" goes on.
		if(hasCapital)
		{
			meaning = string.Empty;
			return false;
		}
		HttpWebRequest request;
		Stream requestStream;
		HttpWebResponse response;
		Stream responseStream;
		StreamReader reader;
		string page;
		string URL = StringResources.LookupString(1782671605) + word;

		request = null;
		requestStream = null;
		response = null;
		responseStream = null;
		reader = null;
		try
		{
			request = (HttpWebRequest)WebRequest.Create(URL);
			response = (HttpWebResponse)request.GetResponse();
			responseStream = response.GetResponseStream();
			reader = new StreamReader(responseStream, Encoding.GetEncoding(StringResources.LookupString(1782671561)));
			page = reader.ReadToEnd();
			int position;
			int posEnd;
			int startIndex;

			// A page holding this marker counts as no result.
			if(page.IndexOf(StringResources.LookupString(1782671556)) >= 0)
			{
				meaning = string.Empty;
				return false;
			}

			string marker = word + StringResources.LookupString(1782698367);
			position = page.IndexOf(marker);
			// Index 0 is treated like not found as well.
			if(position < 1)
			{
				meaning = string.Empty;
				return false;
			}

			marker = StringResources.LookupString(1782671397);
			position = page.IndexOf(marker, position);
			if(position < 1)
			{
				meaning = string.Empty;
				return false;
			}

			// The meaning starts after the marker: found at 100 with length 5, it starts at 105,
			// and an end marker at 140 yields 35 characters.
			startIndex = position + marker.Length;

			posEnd = page.IndexOf(StringResources.LookupString(1782671487), startIndex);
			if(posEnd < 1)
			{
				meaning = string.Empty;
				return false;
			}
			meaning = page.Substring(startIndex, posEnd-startIndex).Replace(StringResources.LookupString(1782671478), StringResources.LookupString(1782698645)).Replace(StringResources.LookupString(1782701049), StringResources.LookupString(1782698645)).Trim();
			return true;
		}
		catch(Exception exc)
		{
			LogWriter.WriteLog(exc.Message + StringResources.LookupString(1782702016) + exc.StackTrace);

			meaning = string.Empty;
			return false;
		}
		finally
		{
			// Each close is guarded on its own so one failure does not skip the rest.
			if(reader != null){try{reader.Close();}catch(Exception){}}
			if(requestStream != null){try{requestStream.Close();}catch(Exception){}}
			if(responseStream != null){try{responseStream.Close();}catch(Exception){}}
			if(response != null){try{response.Close();}catch(Exception){}}
		}
	}
}
