/*
 * Shows a prompt, a button that opens a file dialog, and a caption and path label that stay hidden
 * until a path exists. The chosen or assigned path is read back through GetPathText.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

sealed class FilePickerControl : System.Windows.Forms.UserControl {
    private System.Windows.Forms.Button selectButton;
    private System.Windows.Forms.Label promptLabel;
    private System.Windows.Forms.Label pathLabel;
    private System.Windows.Forms.Label currentFileCaptionLabel;
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.OpenFileDialog openFileDialog;
    internal FilePickerControl() {
        InitializeComponent();
    }
    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    #region 初始化用户控件
    private void InitializeComponent() {
        this.selectButton = new System.Windows.Forms.Button();
        this.promptLabel = new System.Windows.Forms.Label();
        this.pathLabel = new System.Windows.Forms.Label();
        this.currentFileCaptionLabel = new System.Windows.Forms.Label();
        this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
        this.SuspendLayout();
        this.selectButton.Font = new System.Drawing.Font(StringResources.LookupString(1782690845), 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.selectButton.Location = new System.Drawing.Point(54, 44);
        this.selectButton.Name = StringResources.LookupString(1782690972);
        this.selectButton.Size = new System.Drawing.Size(125, 41);
        this.selectButton.TabIndex = 6;
        this.selectButton.Text = StringResources.LookupString(1782672662);
        this.selectButton.UseVisualStyleBackColor = true;
        this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
        this.promptLabel.AutoSize = true;
        this.promptLabel.Font = new System.Drawing.Font(StringResources.LookupString(1782690845), 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.promptLabel.Location = new System.Drawing.Point(16, 11);
        this.promptLabel.Name = StringResources.LookupString(1782690822);
        this.promptLabel.Size = new System.Drawing.Size(496, 24);
        this.promptLabel.TabIndex = 5;
        this.promptLabel.Text = StringResources.LookupString(1782672647);
        this.pathLabel.Font = new System.Drawing.Font(StringResources.LookupString(1782690845), 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.pathLabel.Location = new System.Drawing.Point(50, 133);
        this.pathLabel.Name = StringResources.LookupString(1782691064);
        this.pathLabel.Size = new System.Drawing.Size(562, 71);
        this.pathLabel.TabIndex = 5;
        this.pathLabel.Visible = false;
        this.currentFileCaptionLabel.AutoSize = true;
        this.currentFileCaptionLabel.Font = new System.Drawing.Font(StringResources.LookupString(1782690845), 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.currentFileCaptionLabel.Location = new System.Drawing.Point(50, 97);
        this.currentFileCaptionLabel.Name = StringResources.LookupString(1782690954);
        this.currentFileCaptionLabel.Size = new System.Drawing.Size(159, 24);
        this.currentFileCaptionLabel.TabIndex = 5;
        this.currentFileCaptionLabel.Text = StringResources.LookupString(1782672568);
        this.currentFileCaptionLabel.Visible = false;
        this.openFileDialog.FileName = StringResources.LookupString(1782672544);
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.selectButton);
        this.Controls.Add(this.currentFileCaptionLabel);
        this.Controls.Add(this.pathLabel);
        this.Controls.Add(this.promptLabel);
        this.Name = StringResources.LookupString(1782672535);
        this.Size = new System.Drawing.Size(630, 220);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #region 获取各种参数
    internal void SetStatusText(string text) {
        this.promptLabel.Text = text;
    }
    internal string GetStatusText() {
        return this.promptLabel.Text;
    }
    internal string GetPathText() {
        return this.pathLabel.Text;
    }
    /// <summary>
    /// Non-empty text reveals both labels, but empty text never hides them again. Null throws at
    /// the Length check after the label is already set.
    /// </summary>
    internal void SetPathText(String text) {
        this.pathLabel.Text = text;
        if (text.Length > 0) {
            this.pathLabel.Visible = true;
            this.currentFileCaptionLabel.Visible = true;
        }
    }
    #endregion
    #endregion
    private void selectButton_Click(object sender, System.EventArgs e) {
        // The filter is reset on every click. Cancelling the dialog keeps the previous path and
        // visibility.
        this.openFileDialog.Filter = StringResources.LookupString(1782672632);
        if (this.openFileDialog.ShowDialog() == DialogResult.OK) {
            this.pathLabel.Visible = true;
            this.currentFileCaptionLabel.Visible = true;
            this.pathLabel.Text = this.openFileDialog.FileName;
        }
    }
}
