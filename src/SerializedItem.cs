/*
 * Base for items identified by an ItemKind owner and an index, with FromXml building the concrete
 * item from an XML element. FromXml picks the subclass from the element's numeric type attribute
 * and casts that same number to the ItemKind it passes on. Equality needs the same runtime type,
 * index and owner.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

internal abstract class SerializedItem
{
    protected int index;
    protected ItemKind owner;

    internal abstract string Label();
    internal abstract string TypeName();
    internal abstract string Description();
    internal abstract XmlElement ToXml(XmlDocument document);
    internal abstract bool IsLeaf();
    internal abstract string FormatValue(object value);

    internal SerializedItem(ItemKind owner, int index)
    {
        this.owner = owner;
        this.index = index;
    }

    internal ItemKind GetOwner()
    {
        return owner;
    }

    internal int GetIndex()
    {
        return index;
    }

    internal void SetIndex(int index)
    {
        this.index = index;
    }

    internal static SerializedItem FromXml(XmlNode node, int index, ArrayList childItems)
    {
        // Returns null when the element name does not match or the type number is not handled. A
        // missing attribute or unparsable text throws instead.
        if (node.Name.Equals(StringResources.LookupString(1782700059)))
        {
            int type = int.Parse(node.Attributes[StringResources.LookupString(1782700050)].Value);

            switch (type)
            {
                case 2:
                    string text = node.InnerText;
                    int id = int.Parse(node.Attributes[StringResources.LookupString(1782700047)].Value);
                    TranslationItem translation = new TranslationItem(index, (ItemKind)type, text, id);
                    return translation;
                case 1:
                    string src = node.InnerText;
                    Annotation annotation = new Annotation(src, (ItemKind)type, index);
                    return annotation;
                case 0:
                    // The question takes childItems rather than an index, so its index is set
                    // after the children are read.
                    OptionsQuestion question = new OptionsQuestion(childItems);
                    question.HasScore = bool.Parse(node.Attributes[StringResources.LookupString(1782700155)].Value);
                    question.Score = double.Parse(node.Attributes[StringResources.LookupString(1782700138)].Value);
                    question.MaxSelections = int.Parse(node.Attributes[StringResources.LookupString(1782700134)].Value);
                    question.MinSelections = int.Parse(node.Attributes[StringResources.LookupString(1782700104)].Value);
                    question.Multiplier = int.Parse(node.Attributes[StringResources.LookupString(1782700986)].Value);

                    question.Options = new List<string>();
                    question.SelectedAnswers = new List<int>();

                    // Children are sorted by name into option texts and selected answer indices.
                    // Any other child is taken as the prompt, with ShowText read from its first
                    // attribute, so the last such child wins.
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (child.Name.Equals(StringResources.LookupString(1782700969)))
                            question.Options.Add(child.InnerText);
                        else if (child.Name.Equals(StringResources.LookupString(1782700964)))
                            question.SelectedAnswers.Add(int.Parse(child.InnerText));
                        else
                        {
                            question.Prompt = child.InnerText;
                            question.ShowText = bool.Parse(child.Attributes[0].Value);
                        }
                    }
                    question.SetIndex(index);
                    return question;
                // Both kinds become an IndexedOption whose value is the element's integer text.
                case 3:
                case 4:
                    int value = int.Parse(node.InnerText);
                    IndexedOption option = new IndexedOption((ItemKind)type, index, value);
                    return option;
                default:
                    return null;
            }
        }

        return null;
    }

    public override bool Equals(object o)
    {
        if (o == null)
        {
            return false;
        }

        // Comparing runtime types keeps items of different subclasses unequal even when they share
        // index and owner.
        if (GetType().Equals(o.GetType()))
        {
            SerializedItem c = (SerializedItem)o;
            return c.index == index && owner == c.owner;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Matches Equals, since equal items share index and owner and so get the same hash.
        // Changing index through SetIndex changes the hash of an item already held in a hashed
        // collection.
        return index.GetHashCode() ^ owner.GetHashCode();
    }
}
