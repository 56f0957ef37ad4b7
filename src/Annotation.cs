using System.Xml;

/// <summary>
/// A note on a line.
/// </summary>
internal sealed class Annotation : SerializedItem
{
    private readonly string text;

    internal Annotation(string text, ItemKind owner, int index)
        : base(owner, index)
    {
        this.text = text;
    }

    internal string GetText()
    {
        return text;
    }

    internal override string Label()
    {
        return "Note";
    }

    internal override string TypeName()
    {
        return Label() + index.ToString();
    }

    internal override string Description()
    {
        return "Note " + index.ToString() + "\n" + text;
    }

    /// <summary>
    /// The element SerializedItem.FromXml reads back: its kind and the note as its text.
    /// </summary>
    internal override XmlElement ToXml(XmlDocument document)
    {
        XmlElement result = document.CreateElement(StringResources.LookupString(1782700059));
        result.SetAttribute(StringResources.LookupString(1782700050), ((int)GetOwner()).ToString());
        result.InnerText = text;
        return result;
    }

    internal override bool IsLeaf()
    {
        return text == null || text.Trim().Length == 0;
    }

    internal override string FormatValue(object value)
    {
        Annotation other = value as Annotation;
        if (other == null)
            return "*Note not valid";
        return other.text == text ? string.Empty : "*Note Changed";
    }
}
