using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// The configuration rule form.
/// </summary>
sealed internal class InputBox : Form {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label messageLabel;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Button okButton;
    private EntryTextBox inputTextBox;

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="message">The message to prompt for the rule.</param>
    /// <param name="title">The title of the form.</param>
    /// <param name="content">The initial content of the rule.</param>
    internal InputBox(String message, String title, String content)
        : base() {
        inputTextBox = new EntryTextBox();
        // Required for Windows Form Designer support
        InitializeComponent();
        Text = title;
        messageLabel.Text = message;
        inputTextBox.Text = content;
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if(disposing) {
            if(components != null) 
                components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
        this.messageLabel = new System.Windows.Forms.Label();
        this.cancelButton = new System.Windows.Forms.Button();
        this.okButton = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // label1
        // 
        this.messageLabel.AutoSize = true;
        this.messageLabel.Location = new System.Drawing.Point(22, 27);
        this.messageLabel.Name = StringResources.LookupString(1782651837);
        this.messageLabel.Size = new System.Drawing.Size(19, 13);
        this.messageLabel.TabIndex = 7;
        this.messageLabel.Text = StringResources.LookupString(1782660942);
        // 
        // button2
        // 
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Location = new System.Drawing.Point(262, 114);
        this.cancelButton.Name = StringResources.LookupString(1782691519);
        this.cancelButton.Size = new System.Drawing.Size(112, 32);
        this.cancelButton.TabIndex = 6;
        this.cancelButton.Text = StringResources.LookupString(1782691503);
        // 
        // button1
        // 
        this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.okButton.Location = new System.Drawing.Point(48, 111);
        this.okButton.Name = StringResources.LookupString(1782690126);
        this.okButton.Size = new System.Drawing.Size(104, 32);
        this.okButton.TabIndex = 5;
        this.okButton.Text = StringResources.LookupString(1782674336);
        this.okButton.Click += new System.EventHandler(this.OnOkClick);
        // 
        // textBox1
        // 
        this.inputTextBox.Location = new System.Drawing.Point(25, 52);
        this.inputTextBox.Multiline = true;
        this.inputTextBox.Name = StringResources.LookupString(1782660795);
        this.inputTextBox.Size = new System.Drawing.Size(384, 49);
        this.inputTextBox.TabIndex = 8;
        // 
        // Form2
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(436, 167);
        this.Controls.Add(this.inputTextBox);
        this.Controls.Add(this.messageLabel);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.okButton);
        this.Name = StringResources.LookupString(1782660771);
        this.Text = StringResources.LookupString(1782660771);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion
    #region Non-Designer codes
    /// <summary>
    /// Return the entered rule content.
    /// </summary>
    /// <returns></returns>
    internal String GetInputText() {
        return inputTextBox.Text;
    }

    /// <summary>
    /// Allow the user to set the rule content.
    /// </summary>
    /// <param name="value"></param>
    internal void SetInputText(String value) {
        inputTextBox.Text = value;
    }

    /// <summary>
    /// Return the set prompt message.
    /// </summary>
    /// <returns></returns>
    internal String GetMessage() {
        return messageLabel.Text;
    }

    /// <summary>
    /// Set the prompt message.
    /// </summary>
    /// <param name="value"></param>
    internal void SetMessage(String value) {
        messageLabel.Text = value;
    }

    /// <summary>
    /// Allow the user to set the form as read-only or not.
    /// </summary>
    /// <param name="value"></param>
    internal void SetInputReadOnly(bool value) {
        inputTextBox.ReadOnly = value;
    }

    /// <summary>
    /// The OK button clicked event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnOkClick(object sender, EventArgs e) {
        this.DialogResult = DialogResult.OK;
        this.Close();
    }

    /// <summary>
    /// The cancel button clicked event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCancelClick(object sender, EventArgs e) {
        inputTextBox.Text = String.Empty;
        this.DialogResult = DialogResult.Cancel;
        this.Close();
    }

    /// <summary>
    /// The display method.
    /// </summary>
    /// <param name="message">The prompt message.</param>
    /// <param name="title">The title of the form.</param>
    /// <param name="content">The initial content of the rule.</param>
    /// <returns>The input by the user.</returns>
    internal static String Prompt(String message, String title, String content) {
        TextInputDialog form = new TextInputDialog(message, title, content);
        form.ShowDialog();
        return form.GetText();
    }

    /// <summary>
    /// Asks for a tag's value and gives the text with the tag, the value between its two ends,
    /// added at the end; the text unchanged when nothing is entered.
    /// </summary>
    internal static String AddTag(String prefix, String suffix, String text) {
        String value = Prompt(prefix + suffix, prefix, String.Empty).Trim();
        return value.Length == 0 ? text : text + prefix + value + suffix;
    }
    #endregion
}
