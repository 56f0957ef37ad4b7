/*
 * Edits an OptionsQuestion in a form. The constructor copies the question's prompt, up to five
 * option texts, checked-answer indices and numeric settings into the controls. The OK handler
 * checks the input and writes it back into that same object, then closes with DialogResult.OK, and
 * GetCurrentItem returns the object. Option boxes and checkboxes are found by name strings built
 * from the letters A–E. These strings match the Name values set in InitializeComponent, not the
 * field names. The dynamic checkbox handler and the paste button change the controls between those
 * two points.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

//***************************************
// command builder form
//***************************************
internal sealed class ListDialog : Form
{
    //---------------------------
    // constructor
    internal ListDialog(OptionsQuestion oC)
    {
        InitializeComponent();
        // Selects the first delimiter so the paste handler has a SelectedItem unless the user
        // changes it.
        cbPaste.SelectedIndex = 0;

        if (oC.Prompt != null)
        {
            tbDisplayName.Text = oC.Prompt;
        }

        if (oC.Options != null)
        {
            for (int i = 0; i < oC.Options.Count; ++i)
            {
                // Example: i = 2 gives "tbAC", which is the Name set on field tbA3; Controls looks
                // up by Name, not by field name.
                string tbName = "tbA" + new string((char)('A' + i), 1);
                TextBox tb = (TextBox)Controls[tbName];
                tb.Text = (string)oC.Options[i];
            }
        }

        if (oC.SelectedAnswers != null)
        {
            for (int h = 0; h < oC.SelectedAnswers.Count; ++h)
            {
                // Each entry is a zero-based row index, so 0 maps to "cbIsActionAA" (field
                // cbIsActionA0).
                int indexCbIsActionChar = (int)oC.SelectedAnswers[h];
                string cbName = "cbIsActionA" + new string((char)('A' + indexCbIsActionChar), 1);
                CheckBox cb = (CheckBox)Controls[cbName];
                cb.Checked = true;
            }
        }

        cbPause.Checked = oC.ShowText;
        // Setting Checked raises CheckedChanged, but oCommand is still null here, so the handler
        // returns at once. Min pause is not disabled and HasScore is not touched.
        cbDynamic.Checked = oC.HasScore;
        tbMinPauseTime.Text = oC.Score.ToString();
        tbRepeat.Text = oC.MaxSelections.ToString();

        if (oC.HasScore == true)
        {
            tbRepeat.Enabled = true;
        }
        else
        {
            tbRepeat.Enabled = false;
        }

        // Assigned only after the controls are filled, which keeps the dynamic handler idle during
        // setup; the OK handler later writes into this same object.
        oCommand = oC;

        // A negative MinSelections hides the number label instead of showing it.
        if (oCommand.MinSelections >= 0)
        {
            labelLineNumber.Visible = true;
            labelLineNumber.Text = oCommand.MinSelections.ToString();
        }
        else
        {
            labelLineNumber.Visible = false;
        }
    }
    
    //---------------------------
    // returns the built command
    internal OptionsQuestion GetCurrentItem()
    {
        // Returns the constructor's object. Prompt is written before any check, and Options,
        // SelectedAnswers, ShowText and HasScore are written before the pause checks. So a failed
        // later check can leave those values changed.
        return oCommand;
    }
    
    //***********************************
    // private methods
    //***********************************

    //---------------------------
    private void InitializeComponent()
    {
        this.btnCancelCommandEditor = new System.Windows.Forms.Button();
        this.btnOkCommandEditor = new System.Windows.Forms.Button();
        this.lblMinPauseTime = new System.Windows.Forms.Label();
        this.tbMinPauseTime = new System.Windows.Forms.TextBox();
        this.lblSeconds = new System.Windows.Forms.Label();
        this.lblA = new System.Windows.Forms.Label();
        this.tbA1 = new System.Windows.Forms.TextBox();
        this.lblB = new System.Windows.Forms.Label();
        this.tbA2 = new System.Windows.Forms.TextBox();
        this.lblC = new System.Windows.Forms.Label();
        this.tbA3 = new System.Windows.Forms.TextBox();
        this.lblD = new System.Windows.Forms.Label();
        this.tbA4 = new System.Windows.Forms.TextBox();
        this.lblE = new System.Windows.Forms.Label();
        this.tbA5 = new System.Windows.Forms.TextBox();
        this.tbDisplayName = new System.Windows.Forms.TextBox();
        this.lblDisplay = new System.Windows.Forms.Label();
        this.cbIsActionA0 = new System.Windows.Forms.CheckBox();
        this.cbPause = new System.Windows.Forms.CheckBox();
        this.cbIsActionA1 = new System.Windows.Forms.CheckBox();
        this.cbIsActionA2 = new System.Windows.Forms.CheckBox();
        this.cbIsActionA3 = new System.Windows.Forms.CheckBox();
        this.lblSettings = new System.Windows.Forms.Label();
        this.cbIsActionA4 = new System.Windows.Forms.CheckBox();
        this.cbDynamic = new System.Windows.Forms.CheckBox();
        this.lblRepeat = new System.Windows.Forms.Label();
        this.tbRepeat = new System.Windows.Forms.TextBox();
        this.rtbPaste = new System.Windows.Forms.RichTextBox();
        this.labelPasteInstruction = new System.Windows.Forms.Label();
        this.cbPaste = new System.Windows.Forms.ComboBox();
        this.lblDelimiter = new System.Windows.Forms.Label();
        this.btnPasteInstruction = new System.Windows.Forms.Button();
        this.lblCommandNumber = new System.Windows.Forms.Label();
        this.labelLineNumber = new System.Windows.Forms.Label();
        this.lblPauseTime = new System.Windows.Forms.Label();
        this.tbPauseTime = new System.Windows.Forms.TextBox();
        this.SuspendLayout();
        // 
        // btnCancelCommandEditor
        // 
        this.btnCancelCommandEditor.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancelCommandEditor.Location = new System.Drawing.Point(518, 432);
        this.btnCancelCommandEditor.Name = "btnCancelCommandEditor";
        this.btnCancelCommandEditor.Size = new System.Drawing.Size(88, 32);
        this.btnCancelCommandEditor.TabIndex = 16;
        this.btnCancelCommandEditor.Text = "Cancel";
        this.btnCancelCommandEditor.Click += new System.EventHandler(this.HandleBtnClickCancelCommandEditorForm);
        // 
        // btnOkCommandEditor
        // 
        this.btnOkCommandEditor.Location = new System.Drawing.Point(245, 429);
        this.btnOkCommandEditor.Name = "btnOkCommandEditor";
        this.btnOkCommandEditor.Size = new System.Drawing.Size(96, 32);
        this.btnOkCommandEditor.TabIndex = 15;
        this.btnOkCommandEditor.Text = "OK";
        this.btnOkCommandEditor.Click += new System.EventHandler(this.HandleBtnClickOKCommandEditorForm);
        // 
        // lblMinPauseTime
        // 
        this.lblMinPauseTime.AutoSize = true;
        this.lblMinPauseTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblMinPauseTime.Location = new System.Drawing.Point(35, 395);
        this.lblMinPauseTime.Name = "lblMinPauseTime";
        this.lblMinPauseTime.Size = new System.Drawing.Size(121, 15);
        this.lblMinPauseTime.TabIndex = 23;
        this.lblMinPauseTime.Text = "Min pause duration:";
        // 
        // tbMinPauseTime
        // 
        this.tbMinPauseTime.Location = new System.Drawing.Point(162, 394);
        this.tbMinPauseTime.Name = "tbMinPauseTime";
        this.tbMinPauseTime.Size = new System.Drawing.Size(25, 20);
        this.tbMinPauseTime.TabIndex = 14;
        this.tbMinPauseTime.Text = "1";
        // 
        // lblSeconds
        // 
        this.lblSeconds.AutoSize = true;
        this.lblSeconds.Location = new System.Drawing.Point(187, 397);
        this.lblSeconds.Name = "lblSeconds";
        this.lblSeconds.Size = new System.Drawing.Size(49, 13);
        this.lblSeconds.TabIndex = 23;
        this.lblSeconds.Text = "seconds";
        // 
        // lblA
        // 
        this.lblA.Location = new System.Drawing.Point(82, 92);
        this.lblA.Name = "lblA";
        this.lblA.Size = new System.Drawing.Size(18, 34);
        this.lblA.TabIndex = 0;
        this.lblA.Text = "A";
        // 
        // tbA1
        // 
        this.tbA1.AcceptsReturn = true;
        this.tbA1.Location = new System.Drawing.Point(106, 92);
        this.tbA1.Multiline = true;
        this.tbA1.Name = "tbAA";
        this.tbA1.Size = new System.Drawing.Size(364, 34);
        this.tbA1.TabIndex = 4;
        // 
        // lblB
        // 
        this.lblB.Location = new System.Drawing.Point(82, 148);
        this.lblB.Name = "lblB";
        this.lblB.Size = new System.Drawing.Size(18, 34);
        this.lblB.TabIndex = 3;
        this.lblB.Text = "B";
        // 
        // tbA2
        // 
        this.tbA2.Location = new System.Drawing.Point(106, 148);
        this.tbA2.Multiline = true;
        this.tbA2.Name = "tbAB";
        this.tbA2.Size = new System.Drawing.Size(364, 34);
        this.tbA2.TabIndex = 6;
        // 
        // lblC
        // 
        this.lblC.Location = new System.Drawing.Point(82, 204);
        this.lblC.Name = "lblC";
        this.lblC.Size = new System.Drawing.Size(18, 34);
        this.lblC.TabIndex = 5;
        this.lblC.Text = "C";
        // 
        // tbA3
        // 
        this.tbA3.Location = new System.Drawing.Point(106, 204);
        this.tbA3.Multiline = true;
        this.tbA3.Name = "tbAC";
        this.tbA3.Size = new System.Drawing.Size(364, 34);
        this.tbA3.TabIndex = 8;
        // 
        // lblD
        // 
        this.lblD.Location = new System.Drawing.Point(82, 260);
        this.lblD.Name = "lblD";
        this.lblD.Size = new System.Drawing.Size(18, 34);
        this.lblD.TabIndex = 7;
        this.lblD.Text = "D";
        // 
        // tbA4
        // 
        this.tbA4.AcceptsReturn = true;
        this.tbA4.Location = new System.Drawing.Point(106, 260);
        this.tbA4.Multiline = true;
        this.tbA4.Name = "tbAD";
        this.tbA4.Size = new System.Drawing.Size(364, 34);
        this.tbA4.TabIndex = 10;
        // 
        // lblE
        // 
        this.lblE.Location = new System.Drawing.Point(82, 314);
        this.lblE.Name = "lblE";
        this.lblE.Size = new System.Drawing.Size(18, 34);
        this.lblE.TabIndex = 9;
        this.lblE.Text = "E";
        // 
        // tbA5
        // 
        this.tbA5.AcceptsReturn = true;
        this.tbA5.Location = new System.Drawing.Point(106, 314);
        this.tbA5.Multiline = true;
        this.tbA5.Name = "tbAE";
        this.tbA5.Size = new System.Drawing.Size(364, 34);
        this.tbA5.TabIndex = 12;
        // 
        // tbDisplayName
        // 
        this.tbDisplayName.Location = new System.Drawing.Point(106, 38);
        this.tbDisplayName.Multiline = true;
        this.tbDisplayName.Name = "tbDisplayName";
        this.tbDisplayName.Size = new System.Drawing.Size(364, 34);
        this.tbDisplayName.TabIndex = 1;
        // 
        // lblDisplay
        // 
        this.lblDisplay.AutoSize = true;
        this.lblDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblDisplay.Location = new System.Drawing.Point(14, 38);
        this.lblDisplay.Name = "lblDisplay";
        this.lblDisplay.Size = new System.Drawing.Size(74, 24);
        this.lblDisplay.TabIndex = 14;
        this.lblDisplay.Text = "display";
        // 
        // cbIsActionA0
        // 
        this.cbIsActionA0.AutoSize = true;
        this.cbIsActionA0.Location = new System.Drawing.Point(41, 92);
        this.cbIsActionA0.Name = "cbIsActionAA";
        this.cbIsActionA0.Size = new System.Drawing.Size(15, 14);
        this.cbIsActionA0.TabIndex = 3;
        this.cbIsActionA0.UseVisualStyleBackColor = true;
        // 
        // cbPause
        // 
        this.cbPause.AutoSize = true;
        this.cbPause.Location = new System.Drawing.Point(219, 16);
        this.cbPause.Name = "cbPause";
        this.cbPause.Size = new System.Drawing.Size(233, 17);
        this.cbPause.TabIndex = 2;
        this.cbPause.Text = "pause in response";
        this.cbPause.UseVisualStyleBackColor = true;
        // 
        // cbIsActionA1
        // 
        this.cbIsActionA1.AutoSize = true;
        this.cbIsActionA1.Location = new System.Drawing.Point(41, 148);
        this.cbIsActionA1.Name = "cbIsActionAB";
        this.cbIsActionA1.Size = new System.Drawing.Size(15, 14);
        this.cbIsActionA1.TabIndex = 5;
        this.cbIsActionA1.UseVisualStyleBackColor = true;
        // 
        // cbIsActionA2
        // 
        this.cbIsActionA2.AutoSize = true;
        this.cbIsActionA2.Location = new System.Drawing.Point(41, 204);
        this.cbIsActionA2.Name = "cbIsActionAC";
        this.cbIsActionA2.Size = new System.Drawing.Size(15, 14);
        this.cbIsActionA2.TabIndex = 7;
        this.cbIsActionA2.UseVisualStyleBackColor = true;
        // 
        // cbIsActionA3
        // 
        this.cbIsActionA3.AutoSize = true;
        this.cbIsActionA3.Location = new System.Drawing.Point(41, 260);
        this.cbIsActionA3.Name = "cbIsActionAD";
        this.cbIsActionA3.Size = new System.Drawing.Size(15, 14);
        this.cbIsActionA3.TabIndex = 9;
        this.cbIsActionA3.UseVisualStyleBackColor = true;
        // 
        // lblSettings
        // 
        this.lblSettings.AutoSize = true;
        this.lblSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblSettings.Location = new System.Drawing.Point(102, 9);
        this.lblSettings.Name = "lblSettings";
        this.lblSettings.Size = new System.Drawing.Size(91, 24);
        this.lblSettings.TabIndex = 16;
        this.lblSettings.Text = "settings";
        // 
        // cbIsActionA4
        // 
        this.cbIsActionA4.AutoSize = true;
        this.cbIsActionA4.Location = new System.Drawing.Point(41, 314);
        this.cbIsActionA4.Name = "cbIsActionAE";
        this.cbIsActionA4.Size = new System.Drawing.Size(15, 14);
        this.cbIsActionA4.TabIndex = 11;
        this.cbIsActionA4.UseVisualStyleBackColor = true;
        // 
        // cbDynamic
        // 
        this.cbDynamic.AutoSize = true;
        this.cbDynamic.Location = new System.Drawing.Point(106, 362);
        this.cbDynamic.Name = "cbDynamic";
        this.cbDynamic.Size = new System.Drawing.Size(150, 17);
        this.cbDynamic.TabIndex = 13;
        this.cbDynamic.Text = "dynamic";
        this.cbDynamic.UseVisualStyleBackColor = true;
        this.cbDynamic.CheckedChanged += new System.EventHandler(this.HandleCheckedChangeCbIsDynamic);
        // 
        // lblRepeat
        // 
        this.lblRepeat.AutoSize = true;
        this.lblRepeat.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblRepeat.Location = new System.Drawing.Point(286, 362);
        this.lblRepeat.Name = "lblRepeat";
        this.lblRepeat.Size = new System.Drawing.Size(142, 15);
        this.lblRepeat.TabIndex = 23;
        this.lblRepeat.Text = "Repetition frequency:";
        // 
        // tbRepeat
        // 
        this.tbRepeat.Enabled = false;
        this.tbRepeat.Location = new System.Drawing.Point(434, 360);
        this.tbRepeat.Name = "tbRepeat";
        this.tbRepeat.Size = new System.Drawing.Size(25, 20);
        this.tbRepeat.TabIndex = 14;
        this.tbRepeat.Text = "0";
        // 
        // rtbPaste
        // 
        this.rtbPaste.Location = new System.Drawing.Point(490, 38);
        this.rtbPaste.Name = "rtbPaste";
        this.rtbPaste.Size = new System.Drawing.Size(341, 255);
        this.rtbPaste.TabIndex = 24;
        this.rtbPaste.Text = "";
        // 
        // labelPasteInstruction
        // 
        this.labelPasteInstruction.AutoSize = true;
        this.labelPasteInstruction.Location = new System.Drawing.Point(487, 20);
        this.labelPasteInstruction.Name = "labelPasteInstruction";
        this.labelPasteInstruction.Size = new System.Drawing.Size(274, 13);
        this.labelPasteInstruction.TabIndex = 25;
        this.labelPasteInstruction.Text = "Paste a set of commands below:";
        // 
        // cbPaste
        // 
        this.cbPaste.FormattingEnabled = true;
        this.cbPaste.Items.AddRange(new object[] {
        "\\",
        "/",
        "~",
        "%"});
        this.cbPaste.Location = new System.Drawing.Point(580, 317);
        this.cbPaste.Name = "cbPaste";
        this.cbPaste.Size = new System.Drawing.Size(114, 21);
        this.cbPaste.TabIndex = 26;
        // 
        // lblDelimiter
        // 
        this.lblDelimiter.AutoSize = true;
        this.lblDelimiter.Location = new System.Drawing.Point(487, 317);
        this.lblDelimiter.Name = "lblDelimiter";
        this.lblDelimiter.Size = new System.Drawing.Size(87, 13);
        this.lblDelimiter.TabIndex = 27;
        this.lblDelimiter.Text = "Choose delimiter";
        // 
        // btnPasteInstruction
        // 
        this.btnPasteInstruction.Location = new System.Drawing.Point(731, 317);
        this.btnPasteInstruction.Name = "btnPasteInstruction";
        this.btnPasteInstruction.Size = new System.Drawing.Size(88, 32);
        this.btnPasteInstruction.TabIndex = 16;
        this.btnPasteInstruction.Text = "Paste instruction";
        this.btnPasteInstruction.Click += new System.EventHandler(this.HandleBtnPasteInstructionClick);
        // 
        // lblCommandNumber
        // 
        this.lblCommandNumber.AutoSize = true;
        this.lblCommandNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblCommandNumber.Location = new System.Drawing.Point(242, 395);
        this.lblCommandNumber.Name = "lblCommandNumber";
        this.lblCommandNumber.Size = new System.Drawing.Size(71, 15);
        this.lblCommandNumber.TabIndex = 23;
        this.lblCommandNumber.Text = "Command #";
        // 
        // labelLineNumber
        // 
        this.labelLineNumber.AutoSize = true;
        this.labelLineNumber.Location = new System.Drawing.Point(316, 397);
        this.labelLineNumber.Name = "labelLineNumber";
        this.labelLineNumber.Size = new System.Drawing.Size(16, 13);
        this.labelLineNumber.TabIndex = 23;
        this.labelLineNumber.Text = "...";
        // 
        // lblPauseTime
        // 
        this.lblPauseTime.AutoSize = true;
        this.lblPauseTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblPauseTime.Location = new System.Drawing.Point(397, 395);
        this.lblPauseTime.Name = "lblPauseTime";
        this.lblPauseTime.Size = new System.Drawing.Size(41, 15);
        this.lblPauseTime.TabIndex = 23;
        this.lblPauseTime.Text = "Pause duration:";
        // 
        // tbPauseTime
        // 
        this.tbPauseTime.Location = new System.Drawing.Point(434, 393);
        this.tbPauseTime.Name = "tbPauseTime";
        this.tbPauseTime.Size = new System.Drawing.Size(25, 20);
        this.tbPauseTime.TabIndex = 14;
        this.tbPauseTime.Text = "20";
        // 
        // ListDialog
        // 
        this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
        this.ClientSize = new System.Drawing.Size(843, 476);
        this.Controls.Add(this.lblDelimiter);
        this.Controls.Add(this.cbPaste);
        this.Controls.Add(this.labelPasteInstruction);
        this.Controls.Add(this.rtbPaste);
        this.Controls.Add(this.cbDynamic);
        this.Controls.Add(this.labelLineNumber);
        this.Controls.Add(this.lblSeconds);
        this.Controls.Add(this.cbIsActionA4);
        this.Controls.Add(this.tbPauseTime);
        this.Controls.Add(this.tbRepeat);
        this.Controls.Add(this.tbMinPauseTime);
        this.Controls.Add(this.lblSettings);
        this.Controls.Add(this.lblPauseTime);
        this.Controls.Add(this.lblRepeat);
        this.Controls.Add(this.lblCommandNumber);
        this.Controls.Add(this.lblMinPauseTime);
        this.Controls.Add(this.cbIsActionA3);
        this.Controls.Add(this.cbIsActionA2);
        this.Controls.Add(this.btnPasteInstruction);
        this.Controls.Add(this.btnCancelCommandEditor);
        this.Controls.Add(this.cbIsActionA1);
        this.Controls.Add(this.btnOkCommandEditor);
        this.Controls.Add(this.cbPause);
        this.Controls.Add(this.tbA1);
        this.Controls.Add(this.cbIsActionA0);
        this.Controls.Add(this.lblA);
        this.Controls.Add(this.lblDisplay);
        this.Controls.Add(this.lblB);
        this.Controls.Add(this.tbDisplayName);
        this.Controls.Add(this.tbA2);
        this.Controls.Add(this.tbA5);
        this.Controls.Add(this.lblC);
        this.Controls.Add(this.lblE);
        this.Controls.Add(this.tbA3);
        this.Controls.Add(this.tbA4);
        this.Controls.Add(this.lblD);
        this.Name = "ListDialog";
        this.Text = "Create a command";
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    //---------------------------
    private void HandleBtnClickOKCommandEditorForm(System.Object sender, System.EventArgs e)
    {
        // save display information
        oCommand.Prompt = tbDisplayName.Text;

        // save action commands
        int iCommandCount = 0;
        // Starts above every index so no row counts as "after an empty one" until an empty box is
        // seen. Example: A="x", B="", C="y": i=1 sets it to 1, then at i=2 the check 2 > 1 shows
        // "Please insert command B first!".
        int iFirstEmptyCommand = int.MaxValue;
        List<string> lsCommands = new List<String>();
        List<int> alIsAction = new List<Int32>();
        // for 5 commands
        for (int i = 0; i < 5; ++i)
        {
            // look for text box command
            string sTextBoxName = "tbA" + new string((char)('A' + i), 1);
            // Looks up by Name ("tbAA".."tbAE"), the same scheme the constructor and paste handler
            // use.
            TextBox tbTextBoxCommand = (TextBox)Controls[sTextBoxName];
            // get its text
            string cTextBoxCommand = tbTextBoxCommand.Text.Trim();

            int iIndexCurrent = i;

            // if command text is empty
            if (cTextBoxCommand.Length == 0)
            {
                //save first empty command	
                iFirstEmptyCommand = iIndexCurrent;
            }
            else
            {
                // command text not empty, save it
                lsCommands.Add(cTextBoxCommand);
            }

            // if not empty after an empty command
            if (iIndexCurrent > iFirstEmptyCommand)
            {
                // pop up error info
                MessageBox.Show("Please insert command " + (char)('A' + iFirstEmptyCommand) + " first!");
                // Returns with only Prompt written to oCommand.
                return;
            }

            string sCheckBoxName = "cbIsActionA" + new string((char)('A' + i), 1);
            CheckBox cbIsActionTrueCommand = (CheckBox)Controls[sCheckBoxName];
            // A ticked box counts even when its text box is empty; the recorded value is the row
            // position 0–4, which the constructor decodes back to a checkbox name.
            if (cbIsActionTrueCommand.Checked)
            {
                iCommandCount += 1;
                alIsAction.Add(i);
            }
        }

        // if no command entered, pop up error info
        if (iCommandCount == 0)
        {
            // The count is of ticked boxes, so text entered without any tick fails here.
            MessageBox.Show("You must enter at least one command!");
            return;
        }

        // save information we've read
        oCommand.SelectedAnswers = alIsAction;
        // Holds only non-empty trimmed texts in row order; because gaps were rejected above,
        // Options[i] is row i.
        oCommand.Options = lsCommands;
        oCommand.ShowText = cbPause.Checked;
        oCommand.HasScore = cbDynamic.Checked;

        // get min pause time
        string sPauseTime = tbMinPauseTime.Text.Trim();
        if (sPauseTime.Length == 0)
        {
            MessageBox.Show("Please enter pause time!");
            return;
        }

        // get pause time
        sPauseTime = tbPauseTime.Text.Trim();
        // sPauseTime now holds tbPauseTime's text, used for Multiplier below; the min pause text
        // is parsed again directly.
        if (sPauseTime.Length == 0)
        {
            MessageBox.Show("Please enter pause time!");
            return;
        }

        // convert pause time to number
        try
        {
            // double.Parse(string) uses the current culture's number format.
            oCommand.Score = double.Parse(tbMinPauseTime.Text.Trim());
        }

        // if it's not a number, pop up error
        catch (FormatException)
        {
            MessageBox.Show("Please enter pause time!");
            return;
        }

        // get iterate count
        try
        {
            // Not trimmed, but int.Parse's default style allows leading and trailing white space;
            // a disabled tbRepeat still keeps and yields its value.
            oCommand.MaxSelections = int.Parse(tbRepeat.Text);
        }

        // if it's not a number, pop up error
        catch (FormatException)
        {
            MessageBox.Show("You must enter an integer for \'repeat how many\'.");
            return;
        }

        // parse pause time as integer
        try
        {
            // The pause is parsed as an int, so "2.5" is rejected here; it must be a whole number.
            oCommand.Multiplier = int.Parse(sPauseTime);
        }

        // if it's not parsable, pop up error
        catch (FormatException)
        {
            MessageBox.Show("Please enter pause time!");
            return;
        }

        // The OK button has no DialogResult set in the designer, so the form closes only here,
        // after every check passes.
        DialogResult = DialogResult.OK;
        Close();
    }

    //---------------------------
    private void HandleBtnClickCancelCommandEditorForm(System.Object sender, System.EventArgs e)
    {
        // The designer already gives the Cancel button DialogResult.Cancel; this sets the same
        // value.
        DialogResult = DialogResult.Cancel;
        Close();
    }

    //---------------------------
    private void HandleCheckedChangeCbIsDynamic(System.Object sender, System.EventArgs e)
    {
        // Null only while the constructor is still filling controls.
        if (oCommand == null)
        {
            return;
        }

        if (cbDynamic.Checked)
        {
            if (isAllCommandBareText())
            {
                // A dynamic command forces min pause to 0 and locks the box.
                tbMinPauseTime.Text = "0";
                tbMinPauseTime.Enabled = false;
                tbRepeat.Enabled = true;
                oCommand.HasScore = true;
            }
            else
            {
                // Unchecking raises CheckedChanged again. That run takes the else branch: it
                // re-enables min pause, disables repeat and sets HasScore false. The next line
                // then disables repeat again.
                cbDynamic.Checked = false;
                tbRepeat.Enabled = false;
            }
        }
        else
        {
            // The text stays "0" if the dynamic branch set it earlier.
            tbMinPauseTime.Enabled = true;
            tbRepeat.Enabled = false;
            oCommand.HasScore = false;
        }
    }

    //---------------------------
    private bool isAllCommandBareText()
    {
        int iNonBareTextCommandCount = 0;

        // Counts items from GetItems() that are OptionsQuestion with HasScore set; other items are
        // ignored, and an empty list yields true.
        for (int i = 0; i < oCommand.GetItems().Count; ++i)
        {
            if ((oCommand.GetItems())[i] is OptionsQuestion)
            {
                OptionsQuestion oOptions = (OptionsQuestion)(oCommand.GetItems())[i];

                if (oOptions.HasScore)
                {
                    ++iNonBareTextCommandCount;
                }
            }
        }

        if (iNonBareTextCommandCount > 0)
        {
            // The message is shown here, so the caller only unchecks the box.
            MessageBox.Show("Only bare text commands allowed after a dynamic command!");
            return false;
        }

        return true;
    }

    //---------------------------
    private void HandleBtnPasteInstructionClick(System.Object sender, System.EventArgs e)
    {
        if (rtbPaste.Text.Length == 0)
        {
            // With nothing pasted, the instruction label's own text is shown as the message.
            MessageBox.Show(labelPasteInstruction.Text);
            return;
        }

        // The combo box accepts typed text; SelectedItem is null when that text is not one of the
        // listed items.
        if (cbPaste.SelectedItem == null || cbPaste.SelectedItem.ToString().Length != 1)
        {
            // delimiter not valid
            MessageBox.Show("Please choose a delimiter.");
            return;
        }

        char chDelimiter = cbPaste.SelectedItem.ToString()[0];

        // trim paste content
        rtbPaste.Text = rtbPaste.Text.Trim();

        // if text to paste starts with the expected prefix
        if (rtbPaste.Text.StartsWith("X" + chDelimiter))

        {
            // look for delimiter
            int iEndIndex = 0;
            // Example with "\": "X\ foo B\ bar C\ baz". i=0 finds "B\" at 7 and puts
            // Substring(2,5) trimmed, "foo", in tbAA. i=1 finds "C\" at 14 and gives "bar". i=2
            // finds no "D\", so the rest, "baz", goes to tbAC. Boxes not reached keep their old
            // text.
            for (int i = 0; i < 5; ++i)
            {

                char chOrigin = (char)('A' + i);
                char chNext = (char)('A' + i + 1);
                string sOrigin = "tbA" + chOrigin;
                // The marker is the next letter plus the delimiter; a matching pair inside option
                // text also splits there.
                string sNext = "" + chNext + chDelimiter;

                if (i == 4)
                {
                    // last one
                    Controls[sOrigin].Text = rtbPaste.Text.Substring(iEndIndex + 2).Trim();
                    break;
                }
                else
                {
                    // Searches from the current marker; that marker has a different letter, so it
                    // is not found again.
                    int iNextIndex = rtbPaste.Text.IndexOf(sNext, iEndIndex);
                    // -1 if not found
                    if (iNextIndex < 0)
                    {
                        // last one
                        Controls[sOrigin].Text = rtbPaste.Text.Substring(iEndIndex + 2).Trim();
                        break;
                    }
                    else
                    {
                        // set content
                        Controls[sOrigin].Text = rtbPaste.Text.Substring(iEndIndex + 2, iNextIndex - iEndIndex - 2).Trim();
                        // The next row's text starts after this marker.
                        iEndIndex = iNextIndex;
                    }
                }
            }
        }

        // if text to paste has no valid prefix, pop up error
        else
        {
            MessageBox.Show("Please paste a command set.");
            return;
        }
    }

    //***********************************
    // private data
    //***********************************
    private System.Windows.Forms.Button btnCancelCommandEditor;	// cancel button
    private System.Windows.Forms.Button btnOkCommandEditor;	// OK button
    /// <summary>
    /// Set at the end of the constructor and read or written by every handler; null before that.
    /// </summary>
    private OptionsQuestion oCommand;	// displayed command object
    private System.Windows.Forms.Label lblMinPauseTime;		// min pause duration label
    private System.Windows.Forms.TextBox tbMinPauseTime;		// min pause time
    private System.Windows.Forms.Label lblSeconds;	// "seconds" label
    private System.Windows.Forms.Label lblA;		// text box label "A"
    /// <summary>
    /// Its Name is "tbAA", the letter form the name lookups use; likewise tbA2–tbA5 are
    /// "tbAB"–"tbAE".
    /// </summary>
    private System.Windows.Forms.TextBox tbA1;		// text box A
    private System.Windows.Forms.Label lblB;		// text box label "B"
    private System.Windows.Forms.TextBox tbA2;		// text box B
    private System.Windows.Forms.Label lblC;		// text box label "C"
    private System.Windows.Forms.TextBox tbA3;		// text box C
    private System.Windows.Forms.Label lblD;		// text box label "D"
    private System.Windows.Forms.TextBox tbA4;		// text box D
    private System.Windows.Forms.Label lblE;		// text box label "E"
    private System.Windows.Forms.TextBox tbA5;		// text box E
    private System.Windows.Forms.TextBox tbDisplayName;	// display name
    private System.Windows.Forms.Label lblDisplay;		// name label
    /// <summary>
    /// Its Name is "cbIsActionAA"; A1–A4 are named with letters B–E the same way.
    /// </summary>
    private System.Windows.Forms.CheckBox cbIsActionA0;	// A's isAction checkbox
    private System.Windows.Forms.CheckBox cbPause;		// pause in response checkbox
    private System.Windows.Forms.CheckBox cbIsActionA1;	// B's isAction checkbox
    private System.Windows.Forms.CheckBox cbIsActionA2;	// C's isAction checkbox
    private System.Windows.Forms.CheckBox cbIsActionA3;	// D's isAction checkbox
    private System.Windows.Forms.Label lblSettings;		// "settings" label
    private System.Windows.Forms.CheckBox cbIsActionA4;	// E's isAction checkbox
    private System.Windows.Forms.CheckBox cbDynamic;	// dynamic command switch
    private System.Windows.Forms.Label lblRepeat;		// repeat times label
    private System.Windows.Forms.TextBox tbRepeat;		// repeat how many
    private System.Windows.Forms.RichTextBox rtbPaste;	// Paste content
    private System.Windows.Forms.Label labelPasteInstruction;	// label prompting to paste a set of commands
    private System.Windows.Forms.ComboBox cbPaste;		// a combo box to choose a delimiter
    private System.Windows.Forms.Label lblDelimiter;		// label prompting to choose a delimiter
    private System.Windows.Forms.Button btnPasteInstruction;	// Paste button
    private System.Windows.Forms.Label lblCommandNumber;			// "Command #" label
    private System.Windows.Forms.Label labelLineNumber;	// line number
    private System.Windows.Forms.Label lblPauseTime;		// pause duration label
    private System.Windows.Forms.TextBox tbPauseTime;		// pause time
}
