using System.Xml;

internal sealed partial class PatchXmlCodec
{
    /// <summary>
    /// The lines of an element written indented, each with its line break: the base lines that
    /// ResolveElementAt patches, split as DiffElements splits a version.
    /// </summary>
    internal static string[] SplitToLines(XmlElement element)
    {
        return new LineReader(ToIndentedReader(element)).GetLines().ToArray();
    }
}
