/// <summary>
/// The state of a BackgroundJob. The jobs were written with several spellings of each state;
/// the spellings of one state share its value.
/// </summary>
internal enum TaskState
{
    Running = 0,
    running = Running,
    Executing = Running,
    Completed = 1,
    Done = Completed,
    Finished = Completed,
    ended = Completed,
    Failed = 2,
    Error = Failed,
    error = Failed,
    Aborted = Failed
}
