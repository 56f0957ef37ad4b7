/// <summary>
/// The editor's state: nothing open, a file loaded, or an edit session running under a lock.
/// </summary>
internal enum EditState
{
    Idle,
    Loaded,
    Editing
}

/// <summary>
/// Whether something plays, runs, is paused or stopped.
/// </summary>
internal enum PlayState
{
    Stopped,
    Playing,
    Running = Playing,
    Paused
}
