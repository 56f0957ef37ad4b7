using System.Xml;

/// <summary>
/// A translation of a line, linked to the line where its translation starts (-1 when unlinked).
/// </summary>
internal sealed class TranslationItem : SerializedItem
{
    private readonly string text;
    private int lineIndex;

    internal TranslationItem(int index, ItemKind owner, string text, int lineIndex)
        : base(owner, index)
    {
        this.text = text;
        this.lineIndex = lineIndex;
    }

    internal TranslationItem(int index, ItemKind owner, string text)
        : this(index, owner, text, -1)
    {
    }

    internal string GetText()
    {
        return text;
    }

    internal int LineIndex()
    {
        return lineIndex;
    }

    internal void LineIndex(int value)
    {
        lineIndex = value;
    }

    internal override string Label()
    {
        return "Translation";
    }

    internal override string TypeName()
    {
        return Label() + index.ToString();
    }

    internal override string Description()
    {
        return "Translation " + index.ToString() + " -> " + lineIndex + "\n" + text;
    }

    /// <summary>
    /// The element SerializedItem.FromXml reads back: its kind, its link and the translation as
    /// its text.
    /// </summary>
    internal override XmlElement ToXml(XmlDocument document)
    {
        XmlElement result = document.CreateElement(StringResources.LookupString(1782700059));
        result.SetAttribute(StringResources.LookupString(1782700050), ((int)GetOwner()).ToString());
        result.SetAttribute(StringResources.LookupString(1782700047), lineIndex.ToString());
        result.InnerText = text;
        return result;
    }

    internal override bool IsLeaf()
    {
        return text == null || text.Trim().Length == 0;
    }

    internal override string FormatValue(object value)
    {
        TranslationItem other = value as TranslationItem;
        if (other == null)
            return "*Translation not valid";
        return other.text == text && other.lineIndex == lineIndex ? string.Empty : "*Translation Changed";
    }
}
