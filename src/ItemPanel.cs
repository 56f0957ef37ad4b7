using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class ItemPanel : Panel
{
    internal ItemPanel()
    {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    /// <summary>
    /// The first argument is ignored. The range check allows index == start, which maps to child 1,
    /// and the highest allowed index maps one past the last child.
    /// </summary>
    internal void RemoveItems(int first, int index)
    {
        int start = ((SequenceEditor)this.Controls[0]).GetStepIndex();
        if (index < start || index > start + this.Controls.Count - 1)
        {
            throw new ApplicationException(StringResources.LookupString(1782624500));
        }
        this.Controls.RemoveAt(index - start + 1);
    }

    /// <summary>
    /// Disposes all existing editors first, then lays out one editor per step from first to last
    /// inclusive, left to right with a 1-pixel gap. lines must hold at least last + 1 items.
    /// </summary>
    internal void AddItems(int first, int last, SubtitleLine[] lines)
    {
        for (int i = this.Controls.Count - 1; i >= 0; i--)
        {
            this.Controls[i].Dispose();
        }

        SequenceEditor previous = null;
        for (int step = first; step <= last; step++)
        {
            SequenceEditor editor = new SequenceEditor();
            this.Controls.Add(editor);
            editor.DisplayStep(lines[step], step);
            if (step == first)
            {
                editor.Location = new Point(0, 0);
            }
            else
            {
                editor.Location = new Point(previous.Location.X + previous.Size.Width + 1, 0);
            }
            previous = editor;
        }
    }

    private void InitializeComponent()
    {
        this.SuspendLayout();
        this.AutoScroll = true;
        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.Name = StringResources.LookupString(1782624313);
        this.Size = new Size(200, 125);
        this.ResumeLayout(false);
    }
}
