/*
 * Lets the user supply source content either as a file picked in an open dialog or as text typed
 * into a rich text box, with two radio buttons switching between the modes. The CheckedChanged
 * handlers show either the file controls or the text box, and GetSourceText reads from whichever
 * mode is active. fileKind, set through SetFileKind or SetupFileSource, chooses the group caption
 * and the dialog filter. SetupFileSource resets the control into file mode with no file chosen.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Media;

/// <summary>
/// Summary description for JavaScriptUserControl.
/// </summary>
internal sealed class SourceChoiceControl : System.Windows.Forms.UserControl
{
    /// <summary>
    /// Value 1 means JavaScript and 2 means a Flash movie when the dialog filter is chosen;
    /// SetupFileSource shows the HTML caption for every value other than 1, including 2.
    /// </summary>
    int fileKind;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.RichTextBox sourceTextBox;
    private System.Windows.Forms.Button browseButton;
    private System.Windows.Forms.Label fileCaptionLabel;
    private System.Windows.Forms.Label fileNameLabel;
    private System.Windows.Forms.RadioButton textRadioButton;
    private System.Windows.Forms.RadioButton fileRadioButton;
    private System.Windows.Forms.GroupBox sourceGroupBox;
    private System.Windows.Forms.OpenFileDialog openFileDialog;

    /// <summary>
    /// Default Class Constructor.
    /// </summary>
    internal SourceChoiceControl()
    {
        InitializeComponent(); // Required by Windows Form Designer.
    }
    internal void SetFileKind(int newVal)
    {
        fileKind = newVal;
    }

    internal int GetFileKind()
    {
        return fileKind;
    }
    /// <summary>
    /// Handles check change event from file radio button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void fileRadioButton_CheckedChanged(object sender, System.EventArgs e)
    {
        // Switching modes raises CheckedChanged on both buttons, so each handler acts only for the
        // button that became checked.
        if (fileRadioButton.Checked == true)
        {
            fileNameLabel.Visible = true;
            fileCaptionLabel.Visible = true;
            browseButton.Visible = true;
            sourceTextBox.Visible = false;
        }
    }

    /// <summary>
    /// Handles check change event from text radio button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void textRadioButton_CheckedChanged(object sender, System.EventArgs e)
    {
        if (textRadioButton.Checked == true)
        {
            fileNameLabel.Visible = false;
            fileCaptionLabel.Visible = false;
            browseButton.Visible = false;
            sourceTextBox.Visible = true;
        }
    }

    internal bool IsFileSource()
    {
        return fileRadioButton.Checked;
    }

    internal string GetSourceText()
    {
        if (fileRadioButton.Checked)
        {
            // In file mode the label holds the full path from the dialog, or an empty string after
            // SetupFileSource until a file is picked.
            return fileNameLabel.Text;
        }
        else // must check text
        {
            return sourceTextBox.Text;
        }
    }

    internal void SetupFileSource(int newVal)
    {
        // Setting Checked fires the handler only when the value changes; if file mode was already
        // on, the handler does not run, so the caption and name label are made visible directly
        // below.
        this.fileRadioButton.Checked = true;
        this.fileCaptionLabel.Visible = true;
        this.fileNameLabel.Text = string.Empty;
        this.fileNameLabel.Visible = true;
        this.fileKind = newVal;
        // Clears the designer's default name so the dialog opens without a preset file.
        openFileDialog.FileName = string.Empty;

        if (fileKind == 1)
        {
            sourceGroupBox.Text = "JavaScript";
        }
        else
        {
            sourceGroupBox.Text = "HTML";
        }
    }

    /// <summary>
    /// Handles click event from the browse button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void browseButton_Click(object sender, System.EventArgs e)
    {
        // For any other fileKind the filter is left unchanged, so the dialog keeps the last filter
        // it had, or none.
        if (fileKind == 2)
        {
            openFileDialog.Filter = "Flash Movie File (*.swf)|*.swf";
        }
        else if (fileKind == 1)
        {
            openFileDialog.Filter = "JavaScript File (*.js)|*.js";
        }
        if (openFileDialog.ShowDialog() == DialogResult.OK)
        {
            // Cancelling the dialog keeps the path that was chosen before.
            fileNameLabel.Text = openFileDialog.FileName;
        }
    }

    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        if (disposing == true && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region This code is required for Designer support - do not modify its contents with the code editor.
    /// <summary>
    /// Text, position and size of each control come from the resource file under the keys passed to
    /// ApplyResources, while names, event wiring and the initial file mode are set in code.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SourceChoiceControl));
        this.sourceTextBox = new System.Windows.Forms.RichTextBox();
        this.browseButton = new System.Windows.Forms.Button();
        this.fileCaptionLabel = new System.Windows.Forms.Label();
        this.fileNameLabel = new System.Windows.Forms.Label();
        this.textRadioButton = new System.Windows.Forms.RadioButton();
        this.fileRadioButton = new System.Windows.Forms.RadioButton();
        this.sourceGroupBox = new System.Windows.Forms.GroupBox();
        this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
        this.sourceGroupBox.SuspendLayout();
        this.SuspendLayout();
        // 
        // sourceTextBox
        // 
        resources.ApplyResources(this.sourceTextBox, "akr");
        this.sourceTextBox.Name = "akr";
        // 
        // browseButton
        // 
        resources.ApplyResources(this.browseButton, "aks");
        this.browseButton.Name = "aks";
        this.browseButton.UseVisualStyleBackColor = true;
        this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
        // 
        // fileCaptionLabel
        // 
        resources.ApplyResources(this.fileCaptionLabel, "akt");
        this.fileCaptionLabel.Name = "akt";
        // 
        // fileNameLabel
        // 
        resources.ApplyResources(this.fileNameLabel, "aku");
        this.fileNameLabel.Name = "aku";
        // 
        // textRadioButton
        // 
        resources.ApplyResources(this.textRadioButton, "akv");
        this.textRadioButton.Name = "akv";
        this.textRadioButton.UseVisualStyleBackColor = true;
        this.textRadioButton.CheckedChanged += new System.EventHandler(this.textRadioButton_CheckedChanged);
        // 
        // fileRadioButton
        // 
        resources.ApplyResources(this.fileRadioButton, "akw");
        this.fileRadioButton.Checked = true;
        this.fileRadioButton.Name = "akw";
        this.fileRadioButton.TabStop = true;
        this.fileRadioButton.UseVisualStyleBackColor = true;
        this.fileRadioButton.CheckedChanged += new System.EventHandler(this.fileRadioButton_CheckedChanged);
        // 
        // sourceGroupBox
        // 
        this.sourceGroupBox.Controls.Add(this.fileRadioButton);
        this.sourceGroupBox.Controls.Add(this.textRadioButton);
        resources.ApplyResources(this.sourceGroupBox, "akx");
        this.sourceGroupBox.Name = "akx";
        this.sourceGroupBox.TabStop = false;
        // 
        // openFileDialog
        // 
        this.openFileDialog.FileName = "openFileDialog1";
        // 
        // SourceChoiceControl
        // 
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.fileNameLabel);
        this.Controls.Add(this.fileCaptionLabel);
        this.Controls.Add(this.browseButton);
        this.Controls.Add(this.sourceTextBox);
        this.Controls.Add(this.sourceGroupBox);
        this.Name = "cb";
        this.sourceGroupBox.ResumeLayout(false);
        this.sourceGroupBox.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion
}
