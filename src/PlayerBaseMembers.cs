/// <summary>
/// Called while a player plays, with its position in seconds.
/// </summary>
internal delegate void PositionCallback(object sender, PositionEventArgs e);

/// <summary>
/// The state of a player, numbered as the media player control's play states.
/// </summary>
internal enum PlaybackState
{
    Undefined = 0,
    Stopped = 1,
    Paused = 2,
    Playing = 3,
    MediaEnded = 8,
    Ready = 10
}

/// <summary>
/// The operations every player provides.
/// </summary>
internal abstract partial class PlayerBase
{
    internal abstract void Play();

    internal abstract void Stop();

    internal abstract PlaybackState GetPlayState();

    /// <summary>
    /// The length of the open media in seconds.
    /// </summary>
    internal abstract double Duration();

    /// <summary>
    /// The position in the open media in seconds.
    /// </summary>
    internal abstract double GetPosition();

    internal abstract string CurrentUrl();

    internal abstract int GetVolume();
}
