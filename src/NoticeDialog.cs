/*
 * Shows a startup notice with two links and a close button. Each link looks up a stored text and
 * passes it to the main form's report view. The close button saves whether the notice appears at
 * the next startup. AppState.sessionData is cast to MainForm, so it must hold that form whenever a
 * link is clicked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

internal sealed class NoticeDialog : System.Windows.Forms.Form
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label lblMemo;
    private System.Windows.Forms.LinkLabel lnkMicrosoftUrl;
    private System.Windows.Forms.LinkLabel llTutorial;
    private System.Windows.Forms.CheckBox chkNotAgain;
    private System.Windows.Forms.Button btnClose;
    private System.Windows.Forms.Label lblNotice;
    [System.Diagnostics.DebuggerNonUserCode()] internal NoticeDialog()
    {
        InitializeComponent();
    }
    [System.Diagnostics.DebuggerNonUserCode()] private void lnkMicrosoftUrl_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
        string text = StringResources.LookupString(1782660227);
        ((MainForm)AppState.sessionData).ShowReportText(text);
    }
    [System.Diagnostics.DebuggerNonUserCode()] private void llTutorial_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
        string text = StringResources.LookupString(1782660305);
        ((MainForm)AppState.sessionData).ShowReportText(text);
    }
    [System.Diagnostics.DebuggerNonUserCode()] private void btnClose_Click(object sender, System.EventArgs e)
    {
        // Ticking the check box stores false, which suppresses the notice. The settings are saved
        // before the form closes, so the choice persists.
        AppState.settings.ShowNoticeAtStartup = ! chkNotAgain.Checked;
        AppState.settings.Save();
        Close();
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()] protected override void Dispose(bool disposing)
    {
        // Skips the container when it is null or when the call comes from a finalizer (disposing
        // false).
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Control names and texts come from string lookups. Layout stays suspended until all six
    /// controls are added, which avoids repeated relayout.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()] private void InitializeComponent()
    {
        this.lblMemo = new System.Windows.Forms.Label();
        this.lnkMicrosoftUrl = new System.Windows.Forms.LinkLabel();
        this.llTutorial = new System.Windows.Forms.LinkLabel();
        this.chkNotAgain = new System.Windows.Forms.CheckBox();
        this.btnClose = new System.Windows.Forms.Button();
        this.lblNotice = new System.Windows.Forms.Label();
        this.SuspendLayout();
        //
        //lblMemo
        //
        this.lblMemo.AutoSize = true;
        this.lblMemo.Location = new System.Drawing.Point(30, 20);
        this.lblMemo.Name = StringResources.LookupString(1782699646);
        this.lblMemo.Size = new System.Drawing.Size(143, 12);
        this.lblMemo.TabIndex = 0;
        this.lblMemo.Text = StringResources.LookupString(1782660140);
        //
        //lnkMicrosoftUrl
        //
        this.lnkMicrosoftUrl.AutoSize = true;
        this.lnkMicrosoftUrl.Location = new System.Drawing.Point(30, 55);
        this.lnkMicrosoftUrl.Name = StringResources.LookupString(1782660106);
        this.lnkMicrosoftUrl.Size = new System.Drawing.Size(413, 12);
        this.lnkMicrosoftUrl.TabIndex = 2;
        this.lnkMicrosoftUrl.TabStop = true;
        this.lnkMicrosoftUrl.Text = StringResources.LookupString(1782660218);
        this.lnkMicrosoftUrl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkMicrosoftUrl_LinkClicked);
        //
        //llTutorial
        //
        this.llTutorial.Location = new System.Drawing.Point(30, 80);
        this.llTutorial.Name = StringResources.LookupString(1782661047);
        this.llTutorial.Size = new System.Drawing.Size(242, 36);
        this.llTutorial.TabIndex = 3;
        this.llTutorial.TabStop = true;
        this.llTutorial.Text = StringResources.LookupString(1782661029);
        this.llTutorial.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llTutorial_LinkClicked);
        //
        //chkNotAgain
        //
        this.chkNotAgain.AutoSize = true;
        this.chkNotAgain.Location = new System.Drawing.Point(299, 86);
        this.chkNotAgain.Name = StringResources.LookupString(1782661075);
        this.chkNotAgain.Size = new System.Drawing.Size(162, 16);
        this.chkNotAgain.TabIndex = 4;
        this.chkNotAgain.Text = StringResources.LookupString(1782661057);
        this.chkNotAgain.UseVisualStyleBackColor = true;
        //
        //btnClose
        //
        this.btnClose.Location = new System.Drawing.Point(376, 20);
        this.btnClose.Name = StringResources.LookupString(1782661934);
        this.btnClose.Size = new System.Drawing.Size(51, 28);
        this.btnClose.TabIndex = 5;
        this.btnClose.Text = StringResources.LookupString(1782661919);
        this.btnClose.UseVisualStyleBackColor = true;
        this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
        //
        //lblNotice
        //
        this.lblNotice.AutoSize = true;
        this.lblNotice.ForeColor = System.Drawing.Color.Red;
        this.lblNotice.Location = new System.Drawing.Point(30, 124);
        this.lblNotice.Name = StringResources.LookupString(1782690173);
        this.lblNotice.Size = new System.Drawing.Size(329, 12);
        this.lblNotice.TabIndex = 6;
        this.lblNotice.Text = StringResources.LookupString(1782660911);
        //
        //NoticeDialog
        //
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(455, 158);
        this.Controls.Add(this.lblNotice);
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.chkNotAgain);
        this.Controls.Add(this.llTutorial);
        this.Controls.Add(this.lnkMicrosoftUrl);
        this.Controls.Add(this.lblMemo);
        this.Name = StringResources.LookupString(1782660970);
        this.Text = StringResources.LookupString(1782660955);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
