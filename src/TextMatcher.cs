/// <summary>
/// Holds no state and does nothing beyond its parameterless constructor.
/// </summary>
internal sealed class TextMatcher
{
    public TextMatcher()
    {
    }
}
