/// <summary>
/// A message a background task leaves for later instead of showing it: the file it concerns,
/// the text, a detail and its kind.
/// </summary>
internal sealed class Job
{
    private readonly string source;
    private readonly string message;
    private readonly string detail;
    private readonly int kind;

    internal Job(string source, string message, string detail, int kind)
    {
        this.source = source;
        this.message = message;
        this.detail = detail;
        this.kind = kind;
    }
}
