/*
 * Modal form that collects a subject and a body and closes with OK only when both pass length
 * checks on save; the return button closes with Cancel. Callers can prefill both fields with
 * SetSubject and SetBody before showing it, then read the trimmed values back with GetSubject and
 * GetBody.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal sealed class CommentDialog : Form
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    internal CommentDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Trims on every read, so surrounding spaces and line breaks never count toward the length
    /// checks or reach the caller.
    /// </summary>
    internal string GetSubject()
    {
        return replyBox.Text.Trim();
    }

    internal void SetSubject(string value)
    {
        replyBox.Text = value;
    }

    internal string GetBody()
    {
        return replyContent.Text.Trim();
    }

    internal void SetBody(string value)
    {
        replyContent.Text = value;
    }

    private void replyBtnOK(object sender, EventArgs e)
    {
        // The subject must be 2 to 160 characters after trimming; for example "  a  " trims to
        // length 1 and is rejected with a message showing the current length, leaving the dialog
        // open.
        if (GetSubject().Length < 2 || GetSubject().Length > 160)
        {
            MessageBox.Show(string.Concat("标题长度应为2到160个字符,当前为", GetSubject().Length, "个字符"));
            return;
        }
        // The body has no minimum, so an empty body passes; only more than 5000 trimmed characters
        // is rejected.
        if (GetBody().Length > 5000)
        {
            MessageBox.Show(string.Concat("内容不能超过5000个字符,当前为", GetBody().Length, "个字符"));
            return;
        }
        Close();
        DialogResult = DialogResult.OK;
    }

    private void returnBtnClick(object sender, EventArgs e)
    {
        Close();
        DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.lblTitle = new System.Windows.Forms.Label();
        this.lblContent = new System.Windows.Forms.Label();
        this.returnBtn = new System.Windows.Forms.Button();
        this.replyBtn = new System.Windows.Forms.Button();
        this.replyBox = new System.Windows.Forms.TextBox();
        this.replyContent = new System.Windows.Forms.TextBox();
        this.SuspendLayout();
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Location = new System.Drawing.Point(33, 20);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(203, 13);
        this.lblTitle.TabIndex = 0;
        this.lblTitle.Text = "以下记录总数大于3000条.";
        // 
        // lblContent
        // 
        this.lblContent.AutoSize = true;
        this.lblContent.Location = new System.Drawing.Point(33, 98);
        this.lblContent.Name = "lblContent";
        this.lblContent.Size = new System.Drawing.Size(159, 13);
        this.lblContent.TabIndex = 2;
        this.lblContent.Text = "目前,您录入的记录总数已超过了3000";
        // 
        // returnBtn
        // 
        this.returnBtn.Location = new System.Drawing.Point(320, 371);
        this.returnBtn.Name = "returnBtn";
        this.returnBtn.Size = new System.Drawing.Size(67, 23);
        this.returnBtn.TabIndex = 3;
        this.returnBtn.Text = "返回";
        this.returnBtn.UseVisualStyleBackColor = true;
        this.returnBtn.Click += new System.EventHandler(this.returnBtnClick);
        // 
        // replyBtn
        // 
        this.replyBtn.Location = new System.Drawing.Point(122, 370);
        this.replyBtn.Name = "replyBtn";
        this.replyBtn.Size = new System.Drawing.Size(67, 24);
        this.replyBtn.TabIndex = 4;
        this.replyBtn.Text = "保存";
        this.replyBtn.UseVisualStyleBackColor = true;
        this.replyBtn.Click += new System.EventHandler(this.replyBtnOK);
        // 
        // replyBox
        // 
        this.replyBox.Location = new System.Drawing.Point(36, 37);
        this.replyBox.Multiline = true;
        this.replyBox.Name = "replyBox";
        this.replyBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.replyBox.Size = new System.Drawing.Size(504, 37);
        this.replyBox.TabIndex = 5;
        // 
        // replyContent
        // 
        this.replyContent.Location = new System.Drawing.Point(35, 122);
        this.replyContent.Multiline = true;
        this.replyContent.Name = "replyContent";
        this.replyContent.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        this.replyContent.Size = new System.Drawing.Size(504, 238);
        this.replyContent.TabIndex = 6;
        // 
        // ReplyForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(577, 419);
        this.Controls.Add(this.replyContent);
        this.Controls.Add(this.replyBox);
        this.Controls.Add(this.replyBtn);
        this.Controls.Add(this.returnBtn);
        this.Controls.Add(this.lblContent);
        this.Controls.Add(this.lblTitle);
        this.Name = "ReplyForm";
        this.Text = "ReplyForm";
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Label lblTitle;
    private System.Windows.Forms.Label lblContent;
    private System.Windows.Forms.Button returnBtn;
    private System.Windows.Forms.Button replyBtn;
    private System.Windows.Forms.TextBox replyBox;
    private System.Windows.Forms.TextBox replyContent;
}
