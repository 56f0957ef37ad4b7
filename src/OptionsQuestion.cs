using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Xsl;

/// <summary>
/// A question with a list of options and its answers.
/// </summary>
internal sealed class OptionsQuestion : SerializedItem
{
    /// <summary>
    /// Text for the question.
    /// </summary>
    internal string Prompt;
    /// <summary>
    /// Available options.
    /// </summary>
    internal List<string> Options;
    /// <summary>
    /// Selected answers.
    /// </summary>
    internal List<int> SelectedAnswers;
    internal bool HasScore;
    internal double Score;
    /// <summary>
    /// Indicate if text format is HTML.
    /// </summary>
    internal bool ShowText = true;
    /// <summary>
    /// Minus one marks these settings as unset; ToString omits MinSelections when negative.
    /// </summary>
    internal int PendingIndex = -1;
    internal int MaxSelections = -1;
    internal int Priority = -1;
    internal int MinSelections = -1;
    /// <summary>
    /// Correct answers the selected answers are compared against.
    /// </summary>
    internal List<int> CorrectAnswers;
    private System.Collections.ArrayList items;

    internal int Multiplier = 1;

    /// <summary>
    /// Constructor for a Media_QuestionOption object.
    /// </summary>
    internal OptionsQuestion(System.Collections.ArrayList items)
        : base(ItemKind.QuestionOptionsAnswer, 0)
    {
        this.items = items;
    }

    internal System.Collections.ArrayList GetItems()
    {
        return items;
    }

    /// <summary>
    /// Returns the label of this item.
    /// </summary>
    internal override string Label()
    {
        return "QuestionOption";
    }

    /// <summary>
    /// Returns the label followed by the item index.
    /// </summary>
    internal override string TypeName()
    {
        return Label() + index.ToString();
    }

    /// <summary>
    /// Returns question detail summary - includes basic question info 
    /// and answers.
    /// </summary>
    internal override string Description()
    {
        // Index comes from the base class.
        return "Question Option " + index.ToString() + "\n" + this.ToString();
    }

    /// <summary>
    /// Returns question detail summary - includes basic question info 
    /// and answers.
    /// </summary>
    public override string ToString()
    {
        // MinSelections is printed as "Preview" and MaxSelections as "Randomize", the latter only
        // when HasScore is set.
        StringBuilder builder = new StringBuilder(20);
        
        if (this.MinSelections >= 0)
            builder.Append("Preview=").Append(MinSelections).Append("\n");
        if (this.HasScore)
            builder.Append("Randomize=").Append(MaxSelections).Append("\n");
        if (Prompt != null && Prompt.Length > 0)
        {
            builder.Append(Prompt).Append('\n');
            builder.Append("IsHTML=").Append(ShowText).Append("\n");
        }
        
        if (Options != null)
        {
            for (int i = 0; i < Options.Count; i++)
            {
                // Options are lettered from 'A'; past 26 options the characters run beyond 'Z'.
                builder.Append((char) ('A' + i)).Append(": ");
                builder.Append(Options[i]).Append("\n");
            }
        }
        
        builder.Append("Answers: ");
        // Throws NullReferenceException if SelectedAnswers is null; answers are zero-based indexes
        // shown as letters, so 2 prints C.
        foreach (int value in SelectedAnswers)
        {
            builder.Append((char) ('A' + value)).Append(' ');
        }
        builder.Append("\nCount=").Append(Multiplier);
        builder.Append("\nRandom=").Append(this.HasScore);
        builder.Append("\nWeight=").Append(this.Score);
        return builder.ToString();
    }

    /// <summary>
    /// Returns XmlElement that has the question as 
    /// defined by the Report$Question schema.
    /// </summary>
    internal override XmlElement ToXml(XmlDocument doc)
    {
        // Attribute names differ from field names: HasScore is written as Random, Score as Weight,
        // MaxSelections as ID and MinSelections as QOID.
        XmlElement question = doc.CreateElement("Question");   // top element name

        // attributes
        question.SetAttribute("ImediaType", ((int)GetOwner()).ToString());
        question.SetAttribute("Random", this.HasScore.ToString());
        // Score uses the current culture's number format, so the same value may serialize
        // differently between machines.
        question.SetAttribute("Weight", this.Score.ToString());
        question.SetAttribute("ID", this.MaxSelections.ToString());
        question.SetAttribute("QOID", this.MinSelections.ToString());
        question.SetAttribute("Count", this.Multiplier.ToString());

        // A whitespace-only prompt is omitted entirely, while ToString still prints it.
        if (Prompt != null && Prompt.Trim().Length > 0)
        {
            XmlElement el = doc.CreateElement("Text");
            el.SetAttribute("IsHTML", ShowText.ToString());
            el.InnerText = Prompt;
            question.AppendChild(el);
        }
        // Options and SelectedAnswers must be non-null here, unlike ToString which tolerates null
        // Options.
        foreach (string s in this.Options)
        {
            XmlElement el = doc.CreateElement("Option");
            el.InnerText = s;
            question.AppendChild(el);
        }
        foreach (int i in this.SelectedAnswers)
        {
            XmlElement el = doc.CreateElement("Answer");
            el.InnerText = i.ToString();
            question.AppendChild(el);
        }
        
        return question;
    }

    /// <summary>
    /// Returns string that represents the differences between two question options
    /// media objects.  If there are no differences then there is no string and 
    /// String.Length returns 0.
    /// </summary>
    internal override string FormatValue(Object o)
    {
        if (o is OptionsQuestion)
        {
            OptionsQuestion other = (OptionsQuestion)o;
            
            // Both questions are serialized into one document so only element content, attributes
            // and order decide equality.
            XmlDocument doc1 = new XmlDocument();
            XmlElement q1Element = ToXml(doc1);
            XmlElement q2Element = other.ToXml(doc1);

            if (q1Element.OuterXml.Equals(q2Element.OuterXml))
                return string.Empty;
            else
                return "*Question Options Changed";
        }
        return "*Question Options not valid";
    }

    /// <summary>
    /// Returns true if there is a question option that is empty.
    /// </summary>
    internal override bool IsLeaf()
    {
        // check question options
        foreach (string str in Options)
        {
            // Throws NullReferenceException if Options or any option is null.
            if (str.Trim().Length == 0)
            {
                return true; // found an empty question option
            }
        }
        return false; // no options empty
    }

    /// <summary>
    /// Compares the selected answers with the correct answers.  Returns true
    /// only if both lists hold the same answers in the same order.
    /// </summary>
    internal bool AnswersAreCorrect()
    {
        // Order matters: selections {1,0} against correct answers {0,1} return false.
        if (CorrectAnswers == null)
        {
            // no correct answers to compare to
            return false;
        }

        // SelectedAnswers must be non-null when CorrectAnswers is set.
        if (CorrectAnswers.Count != SelectedAnswers.Count)
        {
            return false; // one list has more than the other
        }
        
        for (int i = 0; i < CorrectAnswers.Count; i++)
        {
            if (CorrectAnswers[i] != SelectedAnswers[i])
            {
                return false; // at least one isn't the same
            }
        }
        return true;
    }
}
