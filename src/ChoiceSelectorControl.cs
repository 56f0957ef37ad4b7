/*
 * Presents a fixed question with three radio-button answers and converts the checked button to an
 * integer and back. GetSelectedChoice and SetSelectedChoice share one mapping: radioButton4 is 1,
 * radioButton3 is 2, radioButton2 is 3.
 */
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// Summary description for CorrectResponseUserControl.
/// </summary>
internal sealed class ChoiceSelectorControl : System.Windows.Forms.UserControl
{
    /// <summary>
    /// Class Dependencies.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.RadioButton radioButton4;
    private System.Windows.Forms.RadioButton radioButton2;
    private System.Windows.Forms.RadioButton radioButton3;

    /// <summary>
    /// Class Constructor.
    /// </summary>
    internal ChoiceSelectorControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Get user selection.
    /// </summary>
    /// <returns></returns>
    internal int GetSelectedChoice()
    {
        // Returns -1 while no button is checked, which is the state after construction because the
        // designer checks none of them.
        if (radioButton3.Checked == true)
        {
            return 2;
        }
        else if (radioButton2.Checked == true)
        {
            return 3;
        }
        else if (radioButton4.Checked == true)
        {
            return 1;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Set users selection.
    /// </summary>
    /// <param name="selected"></param>
    internal void SetSelectedChoice(int selected)
    {
        // Values other than 1, 2 or 3 leave the current selection as it is; checking one button
        // clears the others because all three sit in the same container.
        if (selected == 2)
        {
            radioButton3.Checked = true;
        }
        else if (selected == 3)
        {
            radioButton2.Checked = true;
        }
        else if (selected == 1)
        {
            radioButton4.Checked = true;
        }
    }

    /// <summary>
    /// Release dependencies.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        if (disposing == true && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Designer generated code
    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
        this.label1 = new System.Windows.Forms.Label();
        this.radioButton2 = new System.Windows.Forms.RadioButton();
        this.radioButton4 = new System.Windows.Forms.RadioButton();
        this.radioButton3 = new System.Windows.Forms.RadioButton();
        this.SuspendLayout();
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.label1.Location = new System.Drawing.Point(34, 14);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(209, 24);
        this.label1.TabIndex = 0;
        this.label1.Text = "What are you saying?";
        // 
        // radioButton2
        // 
        this.radioButton2.AutoSize = true;
        this.radioButton2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.radioButton2.Location = new System.Drawing.Point(34, 55);
        this.radioButton2.Name = "radioButton2";
        this.radioButton2.Size = new System.Drawing.Size(446, 28);
        this.radioButton2.TabIndex = 1;
        this.radioButton2.TabStop = true;
        this.radioButton2.Text = "1. This VoiceXML consists of radio buttons.";
        this.radioButton2.UseVisualStyleBackColor = true;
        // 
        // radioButton4
        // 
        this.radioButton4.AutoSize = true;
        this.radioButton4.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.radioButton4.Location = new System.Drawing.Point(34, 112);
        this.radioButton4.Name = "radioButton4";
        this.radioButton4.Size = new System.Drawing.Size(308, 28);
        this.radioButton4.TabIndex = 1;
        this.radioButton4.TabStop = true;
        this.radioButton4.Text = "2. It appears in capital letters.";
        this.radioButton4.UseVisualStyleBackColor = true;
        // 
        // radioButton3
        // 
        this.radioButton3.AutoSize = true;
        this.radioButton3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.radioButton3.Location = new System.Drawing.Point(34, 165);
        this.radioButton3.Name = "radioButton3";
        this.radioButton3.Size = new System.Drawing.Size(591, 28);
        this.radioButton3.TabIndex = 1;
        this.radioButton3.TabStop = true;
        this.radioButton3.Text = "3. Use SSML to define the pronunciation of AVT.";
        this.radioButton3.UseVisualStyleBackColor = true;
        // 
        // CorrectResponseUserControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.radioButton3);
        this.Controls.Add(this.radioButton4);
        this.Controls.Add(this.radioButton2);
        this.Controls.Add(this.label1);
        this.Name = "CorrectResponseUserControl";
        this.Size = new System.Drawing.Size(630, 220);
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion
}
