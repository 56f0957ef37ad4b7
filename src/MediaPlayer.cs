using System;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// Plays a wave file through the MCI interface and reports its position.
/// </summary>
internal sealed class MediaPlayer
{
	//for the mci interface
	[DllImport("winmm.dll", EntryPoint = "mciSendString")]
	private static extern long mciSendString
		(
		string command,
		StringBuilder returnString,
		int ReturnLength,
		IntPtr callback
		);
    /// <summary>
    /// One reply buffer is shared by every status query, so a later query overwrites the text of an
    /// earlier one.
    /// </summary>
    private StringBuilder reply = new StringBuilder(128);

	#region Private global variables

	//position event
	private PositionCallback notifyEvent;
	private string mciCommand;
	private bool isPaused = false;
	private bool _pauseOnNewLine = false;
	private bool hasFile = false;
	private int currentPosition;
	private Timer timer;
	#endregion Private global variables

	/// <summary>
	/// Synchronized locks on this instance, so adding and removing handlers from different threads
	/// cannot lose a delegate.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
	internal void AddPositionChanged(PositionCallback callback)
	{
		notifyEvent += callback;
	}

	[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
	internal void RemovePositionChanged(PositionCallback callback)
	{
		notifyEvent -= callback;
	}

	internal System.Delegate[] GetHandlers()
	{
		// Throws NullReferenceException when no handler is registered.
		return notifyEvent.GetInvocationList();
	}


    //private constructor
    private MediaPlayer()
    {

    	//setup the position updater
    	timer = new Timer();
		timer.Enabled = false;
		// A Windows Forms timer ticks on the UI thread, so handlers run there every 200 ms while
		// playback is active.
		timer.Interval = 200;
		timer.Tick += new EventHandler(OnTimerTick);
    }

    //singleton instance
    internal static MediaPlayer GetInstance()
    {
        return InstanceHolder.Instance;
    }

   
	//timer tick: reports the position and stops at the end
	private void OnTimerTick(object sender, EventArgs e)
	{

		// The position is captured before the end check, so handlers still get the final position
		// after playback is closed.
		PositionEventArgs m = new PositionEventArgs(GetPosition());

		if(GetPosition() >= GetLength())
		{
			//turn off timer
			Close();
		}
		if(notifyEvent != null)
		{
			notifyEvent( this, m);
		}
	}

	internal void Stop()
	{
		Seek(0);
		mciCommand = "stop avtSpeech";
		mciSendString( mciCommand, null, 0, System.IntPtr.Zero);
		timer.Enabled = false;
	}

	internal void Close()
	{
		mciCommand = "close avtSpeech";
		mciSendString( mciCommand, null, 0, System.IntPtr.Zero);
		timer.Enabled = false;
		hasFile = false;
	}
	
	/// <SUMMARY>
    /// Is the player paused?
    /// </SUMMARY>
    internal bool IsPaused()
    {
        return isPaused;
    }
	
	//methods used to control the wav player
    /// <SUMMARY>
    /// Play/pause the player.
    /// </SUMMARY>
    /// <PARAM name="_isPaused"></PARAM>
    internal void SetPaused(bool _isPaused)
    {
		isPaused = _isPaused;
		if(isPaused)
		{
			//stop updating the position when not playing
			mciCommand = "pause avtSpeech";
			timer.Enabled = false;
		}
		else
		{
			mciCommand = "resume avtSpeech";
			timer.Enabled = true;
		}
		mciSendString(mciCommand, null, 0, System.IntPtr.Zero);
    }

    
    /// <SUMMARY>
   /// Open a media file for playing.
   /// </SUMMARY>
   /// <PARAM name="path"></PARAM>
    internal void Open(string path)
    {
    	if( hasFile )
		{
			Close();
		}
		
		
		// Quotes are removed so the path cannot end the quoted MCI argument early. A null path
		// becomes an empty file name.
		mciCommand = "open \"" + (path ?? string.Empty).Replace("\"", string.Empty) + "\" type waveaudio alias avtSpeech";
        // hasFile is set only when the open succeeded.
        long openResult = mciSendString(mciCommand, null, 0, System.IntPtr.Zero);        


		hasFile = (int)openResult == 0;
	}

	internal void Resume()
    {
		if(hasFile)
		{
			mciCommand = "play avtSpeech";
			// The notify flag is added only while the repeat flag is set.
			if(_pauseOnNewLine)
			{
				mciCommand += " notify";
			}
			//forward the position every 200 ms
			mciSendString( mciCommand, null, 0, System.IntPtr.Zero );
        	timer.Enabled = true;		
    	}
    }

    
	//Seek to the given position
	internal void Seek(int _position)
    {
    	currentPosition = _position;
        mciCommand = "seek avtSpeech to " + currentPosition.ToString();
        mciSendString( mciCommand, null, 0, System.IntPtr.Zero );
    }
	
	//Get current position
	internal int GetPosition()
    {
		mciCommand = "status avtSpeech position";    
        mciSendString( mciCommand, reply, reply.Capacity, System.IntPtr.Zero );
		// int.Parse throws FormatException when the reply is empty or not numeric, for example
		// when no file is open.
		currentPosition = int.Parse( reply.ToString() );
		return currentPosition;
    }
	
	//Get the length of the playing file
	internal int GetLength()
    {
        mciCommand = "status avtSpeech length";
        mciSendString( mciCommand, reply, 128, System.IntPtr.Zero );            
        int length = int.Parse( reply.ToString() );;
        return length;
	}

	//Get player status
	//<summary>possible values [stopped, paused, playing]</summary>
	internal string GetMode()
    {
		mciSendString( "status avtSpeech mode", reply, reply.Capacity, System.IntPtr.Zero );
		return reply.ToString();
	}

	
    //returns 0 when the player reports no mode
    internal int GetDuration()
    {
		// An empty mode reply means the alias is not open, so 0 is returned instead of parsing.
		if( GetMode() != string.Empty )
		{
			mciSendString( "status avtSpeech length", reply, reply.Capacity, System.IntPtr.Zero );
			return int.Parse( reply.ToString() );
		}
		return 0;
	}
    
    /// <SUMMARY>
    /// Sends the value to the player when it is within 0 - 1000.
    /// </SUMMARY>
    internal void SetVolume(int _value)
    {
		if(_value >= 0 && _value <= 1000)
		{
			mciSendString("setaudio avtSpeech volume to " + _value.ToString(), null, 0, System.IntPtr.Zero );
		}
		else
		{
			// Values outside 0 - 1000 are not sent; only a message box is shown.
			MessageBox.Show("Volume must be 0 - 1000" );
		}
	}
	
	internal bool IsRepeat()
	{
		return _pauseOnNewLine;
	}
	
	internal void SetRepeat(bool prop)
	{
		_pauseOnNewLine = prop;
	}

	#region Helper method to convert time in seconds into time in hrs:min:sec format
	//Helper method to convert time in seconds into time in hrs:min:sec format
    internal string FormatTime(int milliseconds)
    {
		int hours = milliseconds / 3600;
		int min = milliseconds / 60;
		min = min % 60;
		milliseconds = milliseconds % 60;
		string rVal = hours.ToString("00") + ":" + min.ToString("00") + ":" + milliseconds.ToString("00");
		return rVal;
	}
	#endregion Helper method to convert time in seconds into time in hrs:min:sec format

	private sealed class InstanceHolder
	{
		internal static readonly MediaPlayer Instance;

		/// <summary>
		/// The CLR runs this static constructor once, on first use, and makes it thread-safe, so
		/// GetInstance always returns the same player.
		/// </summary>
		static InstanceHolder()
		{
			Instance = new MediaPlayer();
		}
	}
}
