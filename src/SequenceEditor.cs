/*
 * Edits one step of a sequence, shown as a waveform preview above a panel whose first control is
 * the text box holding the step's annotation, followed by one EntryControl per element of the
 * step. DisplayStep loads a SubtitleLine into the waveform, and the waveform's segment is then the
 * shared state the other methods read through GetCurrentStep. Text edits go through UpdateText,
 * which stores the annotation and rebuilds the word menus of this row and the previous one,
 * because each row's menu also offers the words of the row after it. Link entries point this step
 * at a later step, and removing one clears the back-reference stored on the other side.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Text;

/// <summary>
/// UI Code for Question Information
/// </summary>
internal sealed class SequenceEditor
    :System.Windows.Forms.UserControl
{
    /// <summary>
    /// Holds the text box at control index 0 and the element entries from index 1 on; loops that
    /// start at 1 or stop above 0 depend on this order.
    /// </summary>
    private System.Windows.Forms.Panel entriesPanel;

    /// <summary>
    /// Shows and edits the step annotation; it is added to entriesPanel first in
    /// InitializeComponent, which puts it at index 0.
    /// </summary>
    private EntryTextBox textBox;

    private System.Windows.Forms.ToolTip toolTip;
    /// <summary>
    /// Owns the displayed SubtitleLine and its step index, so the step data lives here rather than
    /// in a field of this class.
    /// </summary>
    private WaveformControl waveform;

    private System.Windows.Forms.ContextMenu stepMenu;
    private System.Windows.Forms.MenuItem addOptionMenuItem;
    private System.Windows.Forms.MenuItem addNoteMenuItem;
    private System.Windows.Forms.MenuItem addTranslationMenuItem;
    private System.Windows.Forms.MenuItem linkOptionMenuItem;
    private System.Windows.Forms.MenuItem linkTranslationMenuItem;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ContextMenuStrip wordMenu;
    private System.Windows.Forms.MenuItem pronounceMenuItem;
    private System.Windows.Forms.MenuItem separator1;
    private System.Windows.Forms.MenuItem separator2;
    private System.Windows.Forms.MenuItem separator3;
    /// <summary>
    /// When true, the context menus are detached, entries are locked and text edits are not written
    /// back.
    /// </summary>
    private bool readOnly;

    /// <summary>
    /// Word list behind the current word menu, with an empty string at position 0 and the words
    /// from position 1, so a menu item's index equals how many words it keeps.
    /// </summary>
    private string[] menuWords;

    internal SequenceEditor() :
        base()
    {
        // Both controls must exist before InitializeComponent, which sets their properties and
        // adds them to the control tree.
        this.textBox = new EntryTextBox();
        this.waveform = new WaveformControl();

        this.InitializeComponent();
        // Hooked after setup, so every later text edit goes through OnTextBoxTextChanged.
        this.textBox.TextChanged += new System.EventHandler(this.OnTextBoxTextChanged);

    }

    /// <summary>
    /// Prefix of generated control names; OnWordMenuItemClick strips it to get the item index back,
    /// and RemoveEntryByName uses the same "cz_" form to find an entry control.
    /// </summary>
    private static readonly string MenuItemPrefix = "cz_";

    /// <summary>
    /// Disposing the container also disposes the components registered with it, such as the tool
    /// tip and the word menu.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The index and its tool tip are set before the null check, so a null line still updates the
    /// index but leaves the entry rows and waveform content as they were.
    /// </summary>
    internal void DisplayStep(SubtitleLine line, int index)
    {
        waveform.SetSegmentIndex(index);
        this.toolTip.SetToolTip(waveform, "x.ID = " + index);

        if (line == null)
        {
            return;
        } // if

        // Stops above 0 so the text box at index 0 survives while every old entry control is
        // disposed.
        for (int i = entriesPanel.Controls.Count -1; i > 0; i--)
        {
            entriesPanel.Controls[i].Dispose();
        } // for

        // The segment must be set before the text box is filled below, so that
        // OnTextBoxTextChanged sees the annotation already matching and does not write it back.
        waveform.SetSegment(line);
        double length = line.Duration() + line.TrailingGap();
        // Steps longer than 120 units plus gap get a message that calls this two minutes, and the
        // row is left without width, text or entries.
        if (line.Duration() + line.TrailingGap() > 120)
        {
            System.Windows.Forms.MessageBox.Show("The preview for the Question (ID = " + index + ") exceeds over 2 minutes in duration.");
            return;
        }

        // With samples per pixel set to a hundredth of RateHz(), the width below works out to about
        // 100 pixels per second whatever RateHz() returns. For example, a 3.5 second step plus gap
        // gives a row about 350 pixels wide.
        waveform.SetSamplesPerPixel((int)waveform.GetSegment().Audio().RateHz() / 100);

        // The row width comes from the total length in samples divided by samples per pixel, which
        // sizes the whole control to the audio.
        int width = (int)(length * waveform.GetSegment().Audio().RateHz() / waveform.GetSamplesPerPixel());
        this.Width = width; // Update Width of this row...
        waveform.Refresh();

        // A null annotation leaves whatever text the box already held.
        if (line.Annotation() != null)
        {
            textBox.Text = line.Annotation();
            this.toolTip.SetToolTip(textBox, "q.Text = " + textBox.Text);
        } // if

        // Each element becomes one EntryControl, placed in order by GetEntryLocation.
        if (line.Elements() != null)
        {
            for (int i = 0; i < line.Elements().Count; i++)
            {
                AddEntry(line.Elements()[i]);
            } // for
        } // if
    }

    /// <summary>
    /// Builds the right-click menu of word prefixes: item i holds the first i words of this row
    /// and, when a following row exists, of the next row too. For words ["a","b"] and no next row,
    /// menuWords is ["", "a", "b"] and the items read "", "_a" and "_a_b", named cz_0, cz_1 and
    /// cz_2.
    /// </summary>
    private void BuildWordMenu()
    {
        string[] words = null;
        // Without the list as grandparent there is no neighbour to read, so only this row's own
        // words are offered.
        if (Parent == null || Parent.Parent == null)
        {
            words = TextHelper.SplitLines(textBox.Text);
        }
        else
        {
            RecordListView list = (RecordListView)Parent.Parent;
            // See if this is the row before the last row
            if (GetStepIndex() < list.GetLayout().GetLines().Length - 1)
            {
                string[] ownWords = TextHelper.SplitLines(textBox.Text);
                string[] nextWords = new string[0];
                if (list.GetLayout().GetLines()[GetStepIndex() + 1].Annotation() != null)
                {
                    nextWords = TextHelper.SplitLines(list.GetLayout().GetLines()[GetStepIndex() + 1].Annotation());
                }

                double nextCount = nextWords.Length;
                int count = (int)nextCount;
                if (nextCount < 1 && nextCount > 0)
                {
                    count = 1;
                }
                // The combined list holds this row's words followed by the next row's words, so
                // prefixes longer than this row's own text reach into the next row.
                string[] combined = new string[ownWords.Length + count];
                Array.Copy(ownWords, 0, combined, 0, ownWords.Length);
                Array.Copy(nextWords, 0, combined, ownWords.Length, count);
                words = combined;
            }
            else
            {
                words = TextHelper.SplitLines(textBox.Text);
            }
        } // if

        menuWords = null;
        this.menuWords = new string[words.Length + 1];
        this.menuWords[0] = string.Empty;
        Array.Copy(words, 0, this.menuWords, 1, words.Length);

        // Old items are disposed from the end so that removal does not shift the indices still to
        // be visited.
        if (this.wordMenu.Items.Count > 0)
        {
            for (int i = this.wordMenu.Items.Count - 1; i >= 0; i--)
            {
                wordMenu.Items[i].Dispose();
            } // for
        }

        for (int i = 0; i < this.menuWords.Length; i++)
        {
            string text = string.Empty;
            // Joining menuWords from index 0 puts the empty first entry in front, so every
            // non-empty item text starts with an underscore.
            text = text + string.Join("_", this.menuWords, 0, i + 1);
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            // The numeric suffix is the only link from a clicked item back to its position in
            // menuWords.
            item.Name = MenuItemPrefix + i;
            item.Click += new EventHandler(this.OnWordMenuItemClick);
            this.wordMenu.Items.Add(item);
        } // for
    }

    internal SubtitleLine GetCurrentStep()
    {
        return waveform.GetSegment();
    }

    internal bool IsReadOnly()
    {
        return readOnly;
    }

    /// <summary>
    /// Switches between editing and read-only by detaching or restoring the step menu, the word
    /// menu and the waveform's menu, and by locking or unlocking each entry control.
    /// </summary>
    internal void SetReadOnly(bool value)
    {
        this.readOnly = value;

        if (value)
        {
            this.ContextMenu = null;
            this.textBox.ReadOnly = true;
            waveform.SetContextMenuLocked(true);
            textBox.ContextMenuStrip = null;
            textBox.ContextMenu = null;
            // The type check skips the text box, which sits in the same panel.
            foreach (Control control in entriesPanel.Controls)
            {
                if (control is EntryControl)
                {
                    ((EntryControl)control).SetLocked(true);
                }
            }
        }
        else
        {
            textBox.ReadOnly = false;
            this.ContextMenu = this.stepMenu;
            waveform.SetContextMenuLocked(false);
            textBox.ContextMenuStrip = this.wordMenu;
            foreach (Control control in entriesPanel.Controls)
            {
                if (control is EntryControl)
                {
                    ((EntryControl)control).SetLocked(false);
                }
            }
        }
    }

    internal int GetStepIndex()
    {
        return waveform.GetSegmentIndex();
    }

    /// <summary>
    /// Updates both the stored index and its tool tip, as DisplayStep does.
    /// </summary>
    internal void SetStepIndex(int value)
    {
        waveform.SetSegmentIndex(value);
        this.toolTip.SetToolTip(waveform, "x.ID = " + value);
    }

    internal EntryTextBox GetEntryBox()
    {
        return this.textBox;
    }

    /// <summary>
    /// Creates the menus and layout; the step menu's items take positions 0 to 8, with separators
    /// at 2, 5 and 7, and the text box is added to entriesPanel before any entry, which fixes it at
    /// index 0. The control docks the waveform at the top and the entries panel at the bottom.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.wordMenu = new System.Windows.Forms.ContextMenuStrip(components);
        this.entriesPanel = new System.Windows.Forms.Panel();
        this.toolTip = new System.Windows.Forms.ToolTip(components);
        this.stepMenu = new System.Windows.Forms.ContextMenu();
        this.addOptionMenuItem = new System.Windows.Forms.MenuItem();
        this.addTranslationMenuItem = new System.Windows.Forms.MenuItem();
        this.addNoteMenuItem = new System.Windows.Forms.MenuItem();
        this.linkOptionMenuItem = new System.Windows.Forms.MenuItem();
        this.linkTranslationMenuItem = new System.Windows.Forms.MenuItem();
        this.pronounceMenuItem = new System.Windows.Forms.MenuItem();
        this.separator3 = new System.Windows.Forms.MenuItem();
        this.separator2 = new System.Windows.Forms.MenuItem();
        this.separator1 = new System.Windows.Forms.MenuItem();
        this.entriesPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // textBox
        // 
        this.textBox.ContextMenuStrip = wordMenu;
        this.textBox.Dock = DockStyle.Top;
        this.textBox.Location = new System.Drawing.Point(0, 0);
        this.textBox.Name = "textBox";
        this.textBox.Size = new System.Drawing.Size(250, 20);
        this.textBox.TabIndex = 0;
        this.toolTip.SetToolTip(textBox, "Question");
        this.textBox.MouseDown += new MouseEventHandler(this.OnTextBoxMouseDown);
        // 
        // wordMenu
        // 
        this.wordMenu.Name = "wordMenu";
        this.wordMenu.Size = new System.Drawing.Size(61, 4);
        // 
        // waveform
        // 
        this.waveform.BackColor = System.Drawing.Color.White;
        this.waveform.Dock = DockStyle.Top;
        this.waveform.Location = new System.Drawing.Point(0, 0);
        this.waveform.Name = "waveform";
        this.waveform.Size = new System.Drawing.Size(250, 74);
        this.waveform.TabIndex = 0;
        // 
        // entriesPanel
        // 
        this.entriesPanel.AutoScroll = true;
        this.entriesPanel.BackColor = System.Drawing.Color.Gainsboro;
        this.entriesPanel.Controls.Add(this.textBox);
        this.entriesPanel.Dock = DockStyle.Bottom;
        this.entriesPanel.Location = new System.Drawing.Point(0, 78);
        this.entriesPanel.Name = "entriesPanel";
        this.entriesPanel.Size = new System.Drawing.Size(250, 42);
        this.entriesPanel.TabIndex = 1;
        // 
        // stepMenu
        // 
        this.stepMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.addOptionMenuItem, this.linkOptionMenuItem, this.separator1, this.addTranslationMenuItem, this.linkTranslationMenuItem, this.separator2, this.addNoteMenuItem, this.separator3, this.pronounceMenuItem });
        // 
        // addOptionMenuItem
        // 
        this.addOptionMenuItem.Index = 0;
        this.addOptionMenuItem.Text = "D&elete Question";
        this.addOptionMenuItem.Click += new EventHandler(this.OnAddOptionClick);
        // 
        // addTranslationMenuItem
        // 
        this.addTranslationMenuItem.Index = 3;
        this.addTranslationMenuItem.Text = "Swap With P&revious";
        this.addTranslationMenuItem.Click += new EventHandler(this.OnAddTranslationClick);
        // 
        // addNoteMenuItem
        // 
        this.addNoteMenuItem.Index = 6;
        this.addNoteMenuItem.Text = "Indent -->";
        this.addNoteMenuItem.Click += new EventHandler(this.OnAddNoteClick);
        // 
        // linkOptionMenuItem
        // 
        this.linkOptionMenuItem.Index = 1;
        this.linkOptionMenuItem.Text = "Indent &Option";
        this.linkOptionMenuItem.Click += new EventHandler(this.OnLinkOptionClick);
        // 
        // linkTranslationMenuItem
        // 
        this.linkTranslationMenuItem.Index = 4;
        this.linkTranslationMenuItem.Text = "Indent Translatio&n";
        this.linkTranslationMenuItem.Click += new EventHandler(this.OnLinkTranslationClick);
        // 
        // pronounceMenuItem
        // 
        this.pronounceMenuItem.Index = 8;
        this.pronounceMenuItem.Text = "Pro&nounce";
        this.pronounceMenuItem.Click += new EventHandler(this.OnPronounceClick);
        // 
        // separator3
        // 
        this.separator3.Index = 7;
        this.separator3.Text = "-";
        // 
        // separator2
        // 
        this.separator2.Index = 5;
        this.separator2.Text = "-";
        // 
        // separator1
        // 
        this.separator1.Index = 2;
        this.separator1.Text = "-";
        // 
        // this
        // 
        this.ContextMenu = this.stepMenu;
        this.Controls.Add(this.waveform);
        this.Controls.Add(this.entriesPanel);
        this.Name = "QuestionInformationUI";
        this.Size = new System.Drawing.Size(250, 120);
        this.entriesPanel.ResumeLayout(false);
        this.entriesPanel.PerformLayout();
        this.ResumeLayout(false);

    } // InitializeComponent()

    /// <summary>
    /// Applies a chosen word prefix to the text box and, when the prefix is longer or shorter than
    /// the current text, moves the difference into or out of the next row after asking the user.
    /// </summary>
    private void OnWordMenuItemClick(object sender, EventArgs e)
    {
        ToolStripMenuItem item = (ToolStripMenuItem)sender;
        // The menu index is read back from the item name, so "cz_3" gives 3.
        int selected = Convert.ToInt32(item.Name.Substring(MenuItemPrefix.Length));
        // Editing an existing question.
        string currentText = TextHelper.KeepLettersDigitsPunctuation(this.textBox.Text);
        // Texts are compared after KeepLettersDigitsPunctuation, so characters it drops do not
        // count; choosing the prefix that already matches returns with no change.
        string selectedText = TextHelper.KeepLettersDigitsPunctuation(item.Text);
        // The current position is the smallest i whose first i+1 entries of menuWords, joined with
        // no separator and filtered the same way, equal the filtered current text; with no match
        // the method throws.
        int current = -1;
        if (!currentText.Equals(selectedText))
        {
            StringBuilder joined = new StringBuilder(30);
            for (int i = 0; i < this.menuWords.Length; i++)
            {
                joined.Append(this.menuWords[i]);
                if (TextHelper.KeepLettersDigitsPunctuation(joined.ToString()).Equals(currentText))
                {
                    current = i;
                    break;
                }
            } // for
        }
        else
        {
            return;
        }

        if (current < 0)
        {
            throw new ApplicationException("Unexpected index value.");
        } // if

        RecordListView list = (RecordListView)Parent.Parent;
        // A longer prefix takes words from the next row: with current 2 and selected 3 the single
        // word menuWords[3] is removed from the front of the next row.
        if (selected > current)
        {
				// Appending words....
            if (GetStepIndex() < list.GetLayout().GetLines().Length - 1)
            {
                // Move the words into the next question after getting user confirmation

                int count = selected - current;
                string words = string.Join("_", this.menuWords, current + 1, count);
                if (MessageBox.Show("Do you want to move the words  \"" + words + "\" to the next question?", "Beltebex Audio Media Tools", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // The next row is found by step index, so the list must hold a cell for
                    // GetStepIndex()+1 here.
                    SequenceEditor next = list.FindCell(GetStepIndex() + 1);
                    next.RemoveLeadingWords(words);
                }
                else
                {
                    return;
                } // if-else
            } // if
        } // if
        else if (selected < current && GetStepIndex() < list.GetLayout().GetLines().Length - 1)
            {
            // A shorter prefix hands the trailing words current-selected to the next row. This is
            // never done for the last step.
            int count = (current - selected);
            // For current 4 and selected 2 the words at menuWords positions 3 and 4 are joined and
            // prepended to the next row's text.
            string words = string.Join("_", this.menuWords, selected + 1, count);
            if (MessageBox.Show("Do you want to remove the words  \"" + words + "\" and add them to the next question?", "Beltebex Audio Media Tools", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                SequenceEditor other = list.FindCell(GetStepIndex() + 1);
                other.PrependWords(words);
            }
            else
            {
                return;
            } // if-else
        } // if


        // The chosen prefix text is written last, after any change to the next row was confirmed.
        this.textBox.Text = item.Text;
        this.toolTip.SetToolTip(textBox, textBox.Text);
    }

    /// <summary>
    /// Drops the given leading words from this row's text: for own words [a, b, c] and text "a_b"
    /// it keeps "c". It throws when the first words differ or the given text has more words than
    /// the row.
    /// </summary>
    private void RemoveLeadingWords(string text) // this is for appending...
    {
        string[] question1Words = TextHelper.SplitLines(this.textBox.Text);
        string[] question2Words = TextHelper.SplitLines(text);
        if (!question1Words[0].Equals(question2Words[0]))
        {
            throw new ApplicationException("base names dont match");
        } // if
        if (question2Words.Length > question1Words.Length)
        {
            throw new ApplicationException("Cannot append newVal to myVal");
        } // if
        // The remaining words are joined from the position just past the removed ones and stored
        // as the new annotation.
        this.GetCurrentStep().Annotation(string.Join("_", question1Words, question2Words.Length, question1Words.Length - question2Words.Length));

        this.textBox.Text = this.GetCurrentStep().Annotation();
        this.toolTip.SetToolTip(textBox, textBox.Text);
        // The menu is rebuilt because its prefixes depend on the changed text.
        BuildWordMenu();
    }

    /// <summary>
    /// Puts the given words in front of this row's text with an underscore between, so "x" and
    /// "y_z" give "x_y_z", then stores it and rebuilds the menu.
    /// </summary>
    private void PrependWords(string text) // this is for prepending...
    {
        // newVal_myVal = with_Text
        this.GetCurrentStep().Annotation(text + "_" + this.textBox.Text);
        this.textBox.Text = this.GetCurrentStep().Annotation();
        this.toolTip.SetToolTip(textBox, textBox.Text);

        BuildWordMenu();
    }

    /// <summary>
    /// Changes are skipped while read-only and when the box already equals the stored annotation,
    /// as happens when DisplayStep or UpdateText writes that text into the box.
    /// </summary>
    private void OnTextBoxTextChanged(object sender, EventArgs e)
    {
        if (readOnly)
        {
            return;
        } // if

        if (GetCurrentStep().Annotation() != null && GetCurrentStep().Annotation().Equals(textBox.Text))
        {
            return;
        } // if

        UpdateText(textBox.Text);
    }

    /// <summary>
    /// For the last step this returns the step's own annotation; for any other step it returns an
    /// empty string.
    /// </summary>
    private string GetNextWord()
    {
        RecordListView list = (RecordListView)Parent.Parent;
        SubtitleLine[] lines = list.GetLayout().GetLines();
        if (GetStepIndex() == lines.Length - 1)
        {
            return GetCurrentStep().Annotation(); // this value is needed because it was never renamed by the time we are trying to create the next question...
        }
        else
        {
            lines[GetStepIndex() + 1].Annotation();
        }

        return string.Empty;
    }

    /// <summary>
    /// Starts at 1 and casts each control, relying on every control after the text box being an
    /// EntryControl.
    /// </summary>
    internal void RefreshToolTips()
    {
        for (int i = 1; i < entriesPanel.Controls.Count; i++)
        {
            EntryControl control = (EntryControl)entriesPanel.Controls[i];
            this.toolTip.SetToolTip(control, control.GetToolTip());
        } // for
    }

    /// <summary>
    /// Rebuilds the entry rows from the step's elements and renumbers each element by its list
    /// position, so indices run 0, 1, 2 and so on after a reload.
    /// </summary>
    internal void ClearEntries()
    {
        // Counts down and stops above 0 so removal keeps the text box and does not shift the
        // controls still to be removed.
        for (int i = this.entriesPanel.Controls.Count - 1; i > 0; i--)
        {
            this.entriesPanel.Controls.RemoveAt(i);
        } // for

        if (GetCurrentStep().Elements() != null)
        {
            for (int i = 0; i < GetCurrentStep().Elements().Count; i++)
            {
                SerializedItem item = (SerializedItem)GetCurrentStep().Elements()[i];
                item.SetIndex(i);
                AddEntry(GetCurrentStep().Elements()[i]);
            } // for
        } // if
    }

    /// <summary>
    /// Places the next entry on the same line as the last control when it fits, else at the start
    /// of the line below. With the last entry at (100, 20), 80 wide, extraWidth 40 and a 250-wide
    /// panel, the test gives 220, which fits, so the new entry goes at (180, 20).
    /// </summary>
    private Point GetEntryLocation(int extraWidth)
    {
        // With no entries yet the first one goes just below the text box, at x 0.
        int y = entriesPanel.Controls[0].Height;
        int x = 0;

        if (entriesPanel.Controls.Count == 1)
        {
            x = 0;
        }
        else
        {
            Control last = entriesPanel.Controls[entriesPanel.Controls.Count - 1];
            Point lastLocation = last.Location;
            // extraWidth only widens the fit test; a fitting entry is placed directly after the
            // last one without that gap.
            x = lastLocation.X + last.Width + extraWidth;
            if (x > entriesPanel.Width)
            {
                x = 0;
                Point location = last.Location;
                y = location.Y + last.Height;
            }
            else
            {
                Point location = last.Location;
                x = location.X + last.Width;
                y = last.Location.Y;
            } // if-else
        } // if-else

        return new Point(x, y);
    }

    /// <summary>
    /// Creates the control for one element, positions it before it joins the panel so the last
    /// existing control is still the reference, and adds its tool tip.
    /// </summary>
    private EntryControl AddEntry(object item)
    {
        EntryControl control = new EntryControl((SerializedItem)item);
        // Ten pixels per character of the entry's text estimate its width for the wrap test, so a
        // 6-character label reserves 60.
        int extraWidth = control.Text.Length * 10;
        control.Location = GetEntryLocation(extraWidth);
        this.toolTip.SetToolTip(control, control.GetToolTip());
        entriesPanel.SuspendLayout();
        this.entriesPanel.Controls.Add(control);
        entriesPanel.ResumeLayout();

        return control;
    }

    /// <summary>
    /// When PromoteSpanToFront reports a change, the user is told and the entry rows are rebuilt
    /// from the step's elements.
    /// </summary>
    internal void ClearIfLocked()
    {
        if (GetCurrentStep().PromoteSpanToFront())
        {
            MessageBox.Show("After deleting this question, the last question has changed.  Preview manuscript from this question.");
            ClearEntries();
        } // if
    }

    internal void RefreshToolTip(object sender)
    {
        EntryControl control = (EntryControl)sender;
        this.toolTip.SetToolTip(control, control.GetToolTip());
    }

    /// <summary>
    /// Opens a ListDialog for a new OptionsQuestion built over the step's elements; on OK the
    /// result is numbered with NextIndex, stored, shown and the list marked dirty.
    /// </summary>
    private void OnAddOptionClick(object sender, EventArgs e)
    {
        if (waveform.GetSegment().Elements() == null)
        {
            // A missing element list is created first so the dialog and the Add below have a list
            // to work on.
            waveform.GetSegment().Elements(new ArrayList());
        } // if
        OptionsQuestion question = new OptionsQuestion(waveform.GetSegment().Elements());
        ListDialog dialog = new ListDialog(question);
        if (dialog.ShowDialog(this) == DialogResult.OK) 
        {
            OptionsQuestion result = dialog.GetCurrentItem();
            result.SetIndex(GetCurrentStep().NextIndex());
            waveform.GetSegment().Elements().Add(result);
            AddEntry(result);
            // A scored result may change which options lead the step, so the rows are rebuilt from
            // the elements if PromoteSpanToFront reports a change.
            if (result.HasScore)
            {
                // If this is the option question and we have more than 1 option, we will have to reload the question fields
                if (GetCurrentStep().PromoteSpanToFront())
                {
                    MessageBox.Show("After adding this option, the last question has changed.  Preview manuscript from this question.");
                    ClearEntries();
                } // if
            } // if

            RecordListView list = (RecordListView)Parent.Parent;
            list.SetDirty(true);
        } // if
        // The dialog is disposed whatever the user chose.
        dialog.Dispose();
    }

    /// <summary>
    /// Maps an element's own index to its position in the element list, throwing for a negative id
    /// or when no element carries it.
    /// </summary>
    private int FindEntryPosition(int id)
    {
        if (id < 0)
        {
            throw new ArgumentOutOfRangeException("Id must be nonnegative integer");
        } // if

        for (int i = 0; i < GetCurrentStep().Elements().Count; i++)
        {
            SerializedItem item = (SerializedItem)GetCurrentStep().Elements()[i];
            if (item.GetIndex() == id)
            {
                return i;
            } // if
        } // for

        throw new ArgumentException("No constants in this question have this id");
    }

    /// <summary>
    /// Adds a comment element from trimmed user text; empty text shows a message and adds nothing.
    /// </summary>
    private void OnAddNoteClick(object sender, EventArgs e)
    {
        string input = TextInputDialog.ShowInputDialog("Add Note", "Type Note Text", string.Empty);
        input = input.Trim();
        if (input.Length == 0)
        {
            MessageBox.Show("Need input text!!");
            return;
        }
        if (waveform.GetSegment().Elements() == null)
        {
            waveform.GetSegment().Elements(new ArrayList());
        } // if
        Annotation note = new Annotation(input, ItemKind.Comment, GetCurrentStep().NextIndex());
        waveform.GetSegment().Elements().Add(note);
        AddEntry(note);
        RecordListView list = (RecordListView)Parent.Parent;
        list.SetDirty(true);
    }

    /// <summary>
    /// Adds a translation element from trimmed user text; empty text shows a message and adds
    /// nothing.
    /// </summary>
    private void OnAddTranslationClick(object sender, EventArgs e)
    {
        string input = TextInputDialog.ShowInputDialog("Add Translation", "Add Translation Text", string.Empty);
        input = input.Trim();
        if (input.Length == 0)
        {
            MessageBox.Show("Need input text!!");
            return;
        }
        if (waveform.GetSegment().Elements() == null)
        {
            waveform.GetSegment().Elements(new ArrayList());
        } // if
        TranslationItem translation = new TranslationItem(GetCurrentStep().NextIndex(), ItemKind.Translation, input);
        waveform.GetSegment().Elements().Add(translation);
        AddEntry(translation);
    }

    /// <summary>
    /// Removes the entry whose name carries an element index, after clearing any link to or from
    /// another step when updateLinks is set. The id starts after one prefix character, or two when
    /// the second character is not a digit, so "x12" and "xy12" both give 12.
    /// </summary>
    internal void RemoveEntryByName(string name, bool updateLinks)
    {
        int id = 0;
        int start = 1;
        if (!char.IsDigit(name[start]))
        {
            start = 2;
        }
        // handle x99
        try
        {
            id = int.Parse(name.Substring(start));
        }
        catch (FormatException ex)
        {
            Logger.LogError("Set_Zero_Base_Tag: id_index value= " + start, "FormatException Exception: " + ex.Message + " StackTrace: " + ex.StackTrace);
            MessageBox.Show("Illegal deleted constant id");
            return;
        }
        // The id is the element's own index, which can differ from its list position, so it is
        // looked up first.
        int position = FindEntryPosition(id);
        SerializedItem entry = (SerializedItem)GetCurrentStep().Elements()[position];
        switch (entry.GetOwner())
        {
            case (ItemKind.QuestionOptionsAnswer):
                // since this is indenting this option in, the other option must no longer be indented in
                OptionsQuestion options = (OptionsQuestion)entry;
                if (options.HasScore)
                {
                    // MinSelections holds the index of the step that links to these options, as
                    // written by PromptLinkTarget, and a negative value means no link; that step
                    // loses its option link and false stops the removal from recursing back here.
                    if (updateLinks && options.MinSelections >= 0)
                    {
                        RecordListView optionsList = (RecordListView)Parent.Parent;
                        SequenceEditor optionsTarget = optionsList.FindCell(options.MinSelections);
                        optionsTarget.RemoveFirstOfKind(ItemKind.OptionStart);
                    } // if
                } // if
                break;
            case (ItemKind.Translation):
                int translationCount = 0;
                // count the number of translations, we only update the option if there is one
                for (int i = 0; i < GetCurrentStep().Elements().Count; i++)
                {
                    SerializedItem other = (SerializedItem)GetCurrentStep().Elements()[i];
                    if (other.GetOwner() == ItemKind.Translation)
                    {
                        ++translationCount;
                    } // if
                } // for

                // Only the last remaining translation clears the link from the step named in its
                // LineIndex, so removing one of two translations keeps that link.
                if (translationCount == 1)
                {
                    if (updateLinks)
                    {
                        TranslationItem translation = (TranslationItem)entry;
                        if (translation.LineIndex() >= 0)
                        {
                            RecordListView translationList = (RecordListView)Parent.Parent;
                            SequenceEditor translationTarget = translationList.FindCell(translation.LineIndex());
                            translationTarget.RemoveFirstOfKind(ItemKind.TranslationStart);
                        } // if
                    } // if
                } // if
                break;
            case (ItemKind.OptionStart):
                if (updateLinks)
                {
                    // Removing an option link clears MinSelections on the first scored options of
                    // the target step, ending the back-reference.
                    IndexedOption optionLink = (IndexedOption)entry;
                    RecordListView optionLinkList = (RecordListView)Parent.Parent;
                    SequenceEditor optionLinkTarget = optionLinkList.FindCell(optionLink.GetIndex2());
                    for (int i = 0; i < optionLinkTarget.GetCurrentStep().Elements().Count; i++)
                    {
                        if (optionLinkTarget.GetCurrentStep().Elements()[i] is OptionsQuestion)
                        {
                            OptionsQuestion linkedOptions = (OptionsQuestion)optionLinkTarget.GetCurrentStep().Elements()[i];
                            if (linkedOptions.HasScore)
                            {
                                linkedOptions.MinSelections = -1;
                                optionLinkTarget.RefreshToolTips();
                                break;
                            }
                        } // if
                    } // for
                } // if
                break;
            case (ItemKind.TranslationStart):
                if (updateLinks)
                {
                    // Removing a translation link resets LineIndex to -1 on every translation of
                    // the target step, not just the first.
                    IndexedOption translationLink = (IndexedOption)entry;
                    RecordListView translationLinkList = (RecordListView)Parent.Parent;
                    SequenceEditor translationLinkTarget = translationLinkList.FindCell(translationLink.GetIndex2());
                    for (int i = 0; i < translationLinkTarget.GetCurrentStep().Elements().Count; i++)
                    {
                        if (translationLinkTarget.GetCurrentStep().Elements()[i] is TranslationItem)
                        {
                            TranslationItem linkedTranslation = (TranslationItem)translationLinkTarget.GetCurrentStep().Elements()[i];
                            linkedTranslation.LineIndex(-1);
                        } // if
                    } // for
                    translationLinkTarget.RefreshToolTips();
                } // if
                break;
        } // switch
        // The element is removed only after the linked steps were updated, because the cases above
        // still read it.
        GetCurrentStep().Elements().RemoveAt(position);

        // The control is found by name, which is the same "cz_" prefix followed by the name passed
        // in.
        EntryControl control = (EntryControl)entriesPanel.Controls["cz_" + name];
        this.entriesPanel.Controls.Remove(control);

        // Removing scored options may change which options lead the step, so the rows are rebuilt
        // when PromoteSpanToFront reports a change.
        if (entry.GetOwner() == ItemKind.QuestionOptionsAnswer)
        {
            OptionsQuestion removedOptions = (OptionsQuestion)entry;
            if (removedOptions.HasScore && GetCurrentStep().PromoteSpanToFront())
            {
                MessageBox.Show("After deleting this option, the last question has changed.  Preview manuscript from this question.");
                ClearEntries();
            } // if
        } // if
    }

    /// <summary>
    /// Removes the first entry whose text starts with the label of the given kind, without updating
    /// links, since the caller has already handled the other side.
    /// </summary>
    internal void RemoveFirstOfKind(ItemKind kind)
    {
        // The probe exists only to obtain the label that entry texts of this kind start with.
        IndexedOption probe = new IndexedOption(kind, 0, 0);
        for (int i = 1; i < entriesPanel.Controls.Count; i++)
        {
            EntryControl control = (EntryControl)entriesPanel.Controls[i];
            if (control.Text.StartsWith(probe.Label()))
            {
                RemoveEntryByName(control.Text, false);
                return; // We don't want to subtract 2 times on the same Constant...
            } // if
        } // for
    }

    /// <summary>
    /// This returns the chosen later step, or -1 after telling the user why. On success, it writes
    /// this step's index into the target's scored options (MinSelections) or its first translation
    /// (LineIndex), which is the back-reference that RemoveEntryByName clears.
    /// </summary>
    internal static int PromptLinkTarget(ItemKind kind, int suggested, SubtitleLine[] lines, int currentIndex, RecordListView list)
    {
        string title = "Enter " + ((kind == ItemKind.TranslationStart) ? "Translation" : ((kind == ItemKind.OptionStart) ? "Option" : string.Empty));
        string input = TextInputDialog.ShowInputDialog(title, "Add Question id for this option", suggested.ToString()).Trim();
        if (input.Length == 0)
        {
            MessageBox.Show("Need input text!!");
            return -1;
        }
        int target = -1;
        try
        {
            target = int.Parse(input);
        }
        catch (System.FormatException)
        {
            MessageBox.Show("Need valid numeric input text!!");
            return -1;
        }
        if (target < 0 || target >= lines.Length)
        {
            MessageBox.Show("Question Id must be within range of questions");
            return -1;
        }
        if (target <= currentIndex)
        {
            MessageBox.Show("Question Id must be greater than this question" + currentIndex);
            return -1;
        }
        SubtitleLine targetLine = lines[target];
        if (targetLine.Elements() == null)
        {
            MessageBox.Show("Question must have available possible answers (constants)");
            return -1;
        }
        bool found = false;
        SequenceEditor targetEditor = list.FindCell(target);
        foreach (SerializedItem item in targetLine.Elements())
        {
            if (kind == ItemKind.OptionStart)
            {
                if (item.GetOwner() == ItemKind.QuestionOptionsAnswer)
                {
                    OptionsQuestion options = (OptionsQuestion)item;
                    if (options.HasScore)
                    {
                        found = true;
                        options.MinSelections = currentIndex;
                        // update the question
                        targetEditor.RefreshToolTips();
                        break;
                    } // if
                } // if
            }
            else if (kind == ItemKind.TranslationStart)
            {
                if (item.GetOwner() == ItemKind.Translation)
                {
                    found = true;
                    TranslationItem translation = (TranslationItem)item;
                    translation.LineIndex(currentIndex);
                    // update the question
                    targetEditor.RefreshToolTips();
                    break;
                } // if
            } // if-else
        } // foreach
        if (!found)
        {
            if (kind == ItemKind.TranslationStart)
            {
                MessageBox.Show("Question Id specified must be a question with Translation.");
            }
            else
            {
                MessageBox.Show("Question Id specified must be a question with Options");
            } // if-else
            return -1;
        } // if

        return target;
    }

    /// <summary>
    /// Adds a link of the given kind to a later step, allowing one link of each kind per step. The
    /// later step is suggested by FindFlaggedRow, confirmed by PromptLinkTarget, and stored as
    /// Index2 of the new IndexedOption.
    /// </summary>
    private void AddLink(ItemKind kind, int unused)
    {
        int sameKind = 0;
        // The null check in the loop condition lets a step with no elements count as having none
        // of this kind.
        for (int i = 0; GetCurrentStep().Elements() != null && i < GetCurrentStep().Elements().Count; i++)
        {
            SerializedItem item = (SerializedItem)GetCurrentStep().Elements()[i];
            if (item.GetOwner() == kind)
            {
                sameKind++;
            }
        }
        if (sameKind > 0)
        {
            MessageBox.Show("Constant of same type already exits");
            return;
        } // if
        RecordListView list = (RecordListView)Parent.Parent;
        int suggested = -1;

        if (kind == ItemKind.OptionStart)
        {
            // A negative suggestion means no later step holds options, so there is nothing to link
            // to.
            suggested = list.FindFlaggedRow(ItemKind.QuestionOptionsAnswer, GetStepIndex());

            if (suggested < 0)
            {
                MessageBox.Show("There is no question with answer options in the rest of this product.  Add the options to the final question or the last question with options.");
                return;
            }
        }
        else if (kind == ItemKind.TranslationStart)
        {
            suggested = list.FindFlaggedRow(ItemKind.Translation, GetStepIndex());

            if (suggested < 0)
            {
                MessageBox.Show("There is no question with available translation in the rest of this product.  Add the translation to the final question or the last question with translation.");
                return;
            } // if
        } // if-else

        // PromptLinkTarget has already written this step's index into the target when it returns a
        // value of 0 or more.
        int target = PromptLinkTarget(kind, suggested, list.GetLayout().GetLines(), GetStepIndex(), list);
        if (target < 0)
        {
            return;
        } // if

        if (waveform.GetSegment().Elements() == null)
        {
            waveform.GetSegment().Elements(new ArrayList());
        } // if
        IndexedOption link = new IndexedOption(kind, GetCurrentStep().NextIndex(), target);
        waveform.GetSegment().Elements().Add(link);
        AddEntry(link);
    }

    /// <summary>
    /// Points the first link entry of the given kind at a new target step and refreshes its tool
    /// tip; with no such entry it shows a message and changes nothing.
    /// </summary>
    internal void UpdateLinkIndex(ItemKind kind, int value)
    {
        IndexedOption link;
        foreach (Control control in entriesPanel.Controls)
        {
            if (control is EntryControl && ((EntryControl)control).GetItem().GetOwner() == kind)
            {
                link = (IndexedOption)((EntryControl)control).GetItem();
                link.SetIndex2(value);
                this.toolTip.SetToolTip(control, link.Description());
                return;
            }
        }

        if (kind == ItemKind.TranslationStart)
        {
            MessageBox.Show("Translation does not exist in this question with id=" + GetStepIndex());
            return;
        }
        else if (kind == ItemKind.OptionStart)
        {
            MessageBox.Show("Options do not exist in this question with id=" + GetStepIndex());
        } // if
    }

    /// <summary>
    /// Adds an option link and then marks the list dirty.
    /// </summary>
    private void OnLinkOptionClick(object sender, EventArgs e)
    {
        AddLink(ItemKind.OptionStart, 0);
        RecordListView list = (RecordListView)Parent.Parent;
        list.SetDirty(true);
    }

    /// <summary>
    /// Adds a translation link and then marks the list dirty.
    /// </summary>
    private void OnLinkTranslationClick(object sender, EventArgs e)
    {
        AddLink(ItemKind.TranslationStart, 0);
        RecordListView list = (RecordListView)Parent.Parent;
        list.SetDirty(true);
    }

    /// <summary>
    /// Appends an element under the next free index. When the step would then hold more than one
    /// options element and the new one is scored, PromoteSpanToFront runs and the rows are rebuilt
    /// from the elements, so the element is not added a second time.
    /// </summary>
    internal void AppendItem(SerializedItem item)
    {
        int index = GetCurrentStep().NextIndex();
        item.SetIndex(index);
        waveform.GetSegment().Elements().Add(item);
        if (item is OptionsQuestion)
        {
            OptionsQuestion options = (OptionsQuestion)item;
            int optionsCount = 0;
            for (int i = 0; i < waveform.GetSegment().Elements().Count; i++)
            {
                if (waveform.GetSegment().Elements()[i] is OptionsQuestion)
                {
                    optionsCount++;
                }
            } // for
            // optionsCount includes the element just added, so 2 means one other options element
            // was already present.
            if (options.HasScore && optionsCount > 1)
            {
                GetCurrentStep().PromoteSpanToFront();
                // reload the display
                ClearEntries();
                MessageBox.Show("We can only have one Options constant, we already have other options in question " + GetStepIndex() + ".  These other options have been deleted.");
                return; // We dont want to re-add this...
            } // if
        } // if
        AddEntry(item);
    }

/// <summary>
/// On a right click while read-only the text box gets an empty menu so nothing useful is shown;
/// otherwise the word menu is built on first use and shown.
/// </summary>
private void OnTextBoxMouseDown(object sender, System.Windows.Forms.MouseEventArgs     e)
{
    if (e.Button == System.Windows.Forms.MouseButtons.Right)
    {
        if (readOnly)
        {
            textBox.ContextMenuStrip = new ContextMenuStrip(); // We dont want it to show...
        }
        else
        {
            if (this.wordMenu == null || this.wordMenu.Items.Count == 0)
            {
                BuildWordMenu();
            }

            this.wordMenu.Show();
        }
    } // if
}

    /// <summary>
    /// Stores the annotation, refreshes this row's word menu and the previous row's, whose menu
    /// lists this row's words, then marks the list dirty and refreshes the editor panel of the main
    /// form.
    /// </summary>
    private void UpdateText(string value)
    {
        // This is still usefull when the user saves text for this question ONLY
        // Cannot update within the Windows.Forms.TextChanged event because the strings
        // only match up when the textbox loses focus and an updated event is fired
        this.textBox.Text = value;
        GetCurrentStep().Annotation(value);
        this.toolTip.SetToolTip(textBox, textBox.Text);

        // Without the list as grandparent the annotation is still stored, but menus, dirty state
        // and the main form are left alone.
        if (Parent == null || Parent.Parent == null)
        {
            // This is ok the TextChanged event is fired when first loaded and the Parent is still null.
            return;
        } //  if

        if (this.wordMenu == null)
        {
            return;
        } // if

        RecordListView list = (RecordListView)Parent.Parent;
        BuildWordMenu();
        // Update the question above this (if any)
        if (GetStepIndex() > 0)
        {
            // The list's line at this index must be the same object as the displayed step;
            // otherwise a message is shown and the list is not marked dirty.
            if (list.GetLayout().GetLines()[GetStepIndex()] != GetCurrentStep())
            {
                MessageBox.Show("These questions are not matching.");
                return;
            } // if

            SequenceEditor previous = list.FindCell(GetStepIndex() - 1);
            previous.BuildWordMenu();
        } // if

        // Everything is fine and we can save it...
        list.SetDirty(true);

        // now update our table
        MainForm form = (MainForm)FindForm();
        form.GetEditorPanel().RefreshText();
    }

    /// <summary>
    /// Goes through UpdateText so the empty text is stored and the neighbouring menus are
    /// refreshed.
    /// </summary>
    internal void ClearText()
    {
        UpdateText(string.Empty);
    }

    /// <summary>
    /// Null or empty text is ignored, so this cannot clear the step.
    /// </summary>
    internal void SetTextIfAny(string text)
    {
        if (text == null || text.Length == 0)
        {
            return;
        } // if

        UpdateText(text);
    }

    /// <summary>
    /// Adds words from another step: words from an earlier step go in front and words from a later
    /// step go after, with no separator added. The same step index throws.
    /// </summary>
    internal void InsertText(int stepIndex, string words)
    {
        if (words == null || words.Length == 0)
        {
            return;
        } // if

        string text = string.Empty;
        if (stepIndex == GetStepIndex())
        {
            throw new ArgumentException("Same Question");
        } // if

        if (stepIndex < GetStepIndex())
        {
            text = words + textBox.Text;
        }
        else
        {
            text = textBox.Text + words;
        } // if-else

        UpdateText(text);
    }

/// <summary>
/// Wraps the text with a pronunciation tag through InputBox.AddTag and saves it only when the text
/// changed.
/// </summary>
private void OnPronounceClick(object sender, System.EventArgs e)
{
    if (readOnly)
    {
        return;
    } // if

    string previous = textBox.Text;
    textBox.Text = InputBox.AddTag("[pronun=", "]", textBox.Text);
    if (textBox.Text.Equals(previous))
    {
        return;
    }

    UpdateText(textBox.Text);
}

}
