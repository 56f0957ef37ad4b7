/*
 * Dialog for editing one subtitle line's text. It shows the audio waveform and the line's start
 * and end times, and Apply writes the edited text into the line. Cancel closes without changing
 * the line.
 */
using System;
using System.Windows.Forms;

internal sealed class TokenEditorForm : System.Windows.Forms.Form {


#region Inner Types 
#endregion Inner Types 

#region Fields 

   private ZoomableView viewer;
   private System.Windows.Forms.TextBox verseTextBox;
   private System.Windows.Forms.Button applyButton;
   private System.Windows.Forms.Button cancelButton;
   private string fullText;
   private SubtitleLine line;
   private System.Windows.Forms.Label infoLabel;
   private System.ComponentModel.Container components = null;
#endregion Fields 

#region Constructors 

   internal TokenEditorForm(AudioConverter quran, string quranString, SubtitleLine segment) {
      InitializeComponent();
      viewer.GetWaveformView().SetSignal(quran);
      fullText = quranString;
      line = segment;
      // Times are shown with one decimal, so 12.34 becomes 12.3.
      infoLabel.Text = "Segment Start/End Information: "+string.Format("{0:0.0}", line.StartTime())
         +"/"+string.Format("{0:0.0}", line.EndTime());
   }

   protected override void Dispose(bool disposing) {
      if (disposing && components != null)
         components.Dispose();
      base.Dispose(disposing);
   }

   private void InitializeComponent() {
      viewer = new ZoomableView();
      verseTextBox = new System.Windows.Forms.TextBox();
      applyButton = new System.Windows.Forms.Button();
      cancelButton = new System.Windows.Forms.Button();
      infoLabel = new System.Windows.Forms.Label();
      SuspendLayout();
      // 
      // arabicViewer
      // 
      viewer.BackColor = System.Drawing.SystemColors.GrayText;
      viewer.Location = new System.Drawing.Point(8, 8);
      viewer.Name = "arabicViewer";
      viewer.Size = new System.Drawing.Size(552, 208);
      viewer.TabIndex = 0;
      // 
      // verseTextBox
      // 
      verseTextBox.Location = new System.Drawing.Point(8, 272);
      verseTextBox.Multiline = true;
      verseTextBox.Name = "verseTextBox";
      verseTextBox.Size = new System.Drawing.Size(552, 88);
      verseTextBox.TabIndex = 1;
      verseTextBox.Text = "";
      // 
      // applyButton
      // 
      applyButton.Location = new System.Drawing.Point(576, 32);
      applyButton.Name = "applyButton";
      applyButton.Size = new System.Drawing.Size(48, 40);
      applyButton.TabIndex = 2;
      applyButton.Text = "Apply";
      applyButton.Click += new System.EventHandler(OnApplyClick);
      // 
      // cancelButton
      // 
      cancelButton.Location = new System.Drawing.Point(576, 104);
      cancelButton.Name = "cancelButton";
      cancelButton.Size = new System.Drawing.Size(48, 40);
      cancelButton.TabIndex = 3;
      cancelButton.Text = "Cancel";
      cancelButton.Click += new System.EventHandler(OnCancelClick);
      // 
      // segmentInfo
      // 
      infoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      infoLabel.Location = new System.Drawing.Point(8, 232);
      infoLabel.Name = "segmentInfo";
      infoLabel.Size = new System.Drawing.Size(552, 24);
      infoLabel.TabIndex = 4;
      infoLabel.Text = "TextAlignment";
      // 
      // DialogQuranSegment
      // 
      AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      ClientSize = new System.Drawing.Size(640, 374);
      Controls.Add(infoLabel);
      Controls.Add(cancelButton);
      Controls.Add(applyButton);
      Controls.Add(verseTextBox);
      Controls.Add(viewer);
      Name = "DialogQuranSegment";
      Text = "Quran Segment";
      ResumeLayout(false);
   }

   private void OnCancelClick( object sender, System.EventArgs e ) {
      Close();
   }


   private void OnApplyClick( object sender, System.EventArgs e ) {
      // When the box is empty the user is asked first, and answering No leaves the dialog open and
      // the line unchanged.
      if (verseTextBox.Text.Length == 0 && DialogResult.No 
         == MessageBox.Show("The text box is empty, if you proceed\n" +
         "the text of the current segment will be erased, do you want to proceed?",
         "Remove Segment Text", MessageBoxButtons.YesNo))
         return;
      // This message does not stop the apply, and the text is still written below.
      if (fullText.IndexOf(verseTextBox.Text) < 0)
         MessageBox.Show("The text is not in the specified text, "+
                         "please correct it first.");
      // Text that is only whitespace clears both the reference text and the raw text.
      if (verseTextBox.Text.Trim().Length == 0) {
         line.ReferenceText(string.Empty);
         line.RawText(string.Empty);
      } else {
         // Otherwise the text is split into word groups and rejoined with single spaces, and the
         // raw text is set to the same string.
         LyricWordGroup[] words = LyricWordGroup.Split(verseTextBox.Text);
         System.Text.StringBuilder builder = new System.Text.StringBuilder(20);
         for (int i = 0; i < words.Length; i++)
            builder.Append(words[i].Text()).Append(' ');

         line.ReferenceText(builder.ToString().Trim());
         line.RawText(line.ReferenceText());
      }
      Close();
   }
#endregion Methods 
}
