/*
 * Provides a small text dialog and a panel that loads posts into a tree from a combo-box choice.
 * The dialog shows a prompt and a rich text box; OK closes with the text kept, while Cancel or Esc
 * clears it first, so ShowInputDialog returns an empty string after either. The panel binds
 * label/value pairs to its combo box, and its two buttons parse the selected value as an integer
 * to choose how PostTreeView loads posts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

internal sealed class TextInputDialog : System.Windows.Forms.Form
{
   private System.Windows.Forms.RichTextBox textBox;
   private System.Windows.Forms.Button buttonOK;
   private System.Windows.Forms.Button buttonCancel;
   private System.Windows.Forms.Label label;
   private System.ComponentModel.Container components;
   
   #region Dialog Definition
   internal TextInputDialog()
   {
      InitializeComponent();
   }
   
   /// <summary>
   /// Fills in the title, the prompt and the starting text in one step.
   /// </summary>
   internal TextInputDialog(string label, string title, string defaultResult)
   {
      InitializeComponent();
      this.Text = title;
      this.label.Text = label;
      this.textBox.Text = defaultResult;
   }
   
   protected override void Dispose( bool disposing )
   {
      if(disposing && components != null)
         components.Dispose();
      base.Dispose(disposing);
   }
   
   private void InitializeComponent()
   {
      this.textBox = new System.Windows.Forms.RichTextBox();
      this.buttonOK = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.label = new System.Windows.Forms.Label();
      SuspendLayout();
      // 
      // textBox
      // 
      this.textBox.Location = new System.Drawing.Point(16, 45);
      this.textBox.Name = "path";
      this.textBox.Size = new System.Drawing.Size(384, 36);
      this.textBox.TabIndex = 0;
      this.textBox.Text = "";
      // 
      // buttonOK
      // 
      this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonOK.Location = new System.Drawing.Point(39, 105);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(104, 32);
      this.buttonOK.TabIndex = 1;
      this.buttonOK.Text = "OK";
      this.buttonOK.Click += new EventHandler(OnOkButtonClick);
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(254, 105);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(112, 32);
      this.buttonCancel.TabIndex = 2;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.Click += new EventHandler(OnCancelButtonClick);
      // 
      // label
      // 
      this.label.AutoSize = true;
      this.label.Location = new System.Drawing.Point(13, 19);
      this.label.Name = "label";
      this.label.Size = new System.Drawing.Size(19, 13);
      this.label.TabIndex = 3;
      this.label.Text = "label";
      // 
      // Dialog
      // 
      this.AcceptButton = this.buttonOK;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(500, 156);
      this.Controls.Add(this.label);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.Controls.Add(this.textBox);
      this.Name = "Dialog";
      this.Text = "Dialog";
      ResumeLayout(false);
      PerformLayout();
   }
   #endregion

   #region Simple Variations of Basic Operations
   internal string GetText()
   {
      return textBox.Text;
   }
   
   internal void SetText(string text)
   {
      textBox.Text = text;
   }
   
   internal string GetPrompt()
   {
      return label.Text;
   }
   
   internal void SetPrompt(string text)
   {
      label.Text = text;
   }

   internal void SetReadOnly(bool readOnly)
   {
      textBox.ReadOnly = readOnly;
   }
   #endregion

   private void OnOkButtonClick(Object obj, EventArgs evt)
   {
      DialogResult = DialogResult.OK;
      Close();
   }

   /// <summary>
   /// Clearing the text makes GetText return an empty string after Cancel, the same result as an
   /// empty entry confirmed with OK.
   /// </summary>
   private void OnCancelButtonClick(Object obj, EventArgs evt)
   {
      textBox.Text = "";
      DialogResult = DialogResult.Cancel;
      Close();
   }
   
   /// <summary>
   /// Shows the dialog modally and returns its text after it closes. OK returns the entered text,
   /// and Cancel or Esc returns an empty string; closing from the title bar skips both handlers and
   /// returns the text as it was.
   /// </summary>
   internal static string ShowInputDialog(string message, string title, string defaultResult)
   {
      TextInputDialog dlg = new TextInputDialog(message, title, defaultResult);
      dlg.ShowDialog();
      return dlg.GetText();
   }
}


internal sealed class OptionsPanel : System.Windows.Forms.UserControl
{
   private System.ComponentModel.IContainer components;
   private PostTreeView postTree;
   private System.Windows.Forms.Label descriptionLabel;
   private System.Windows.Forms.ComboBox fileOpsComboBox;
   private System.Windows.Forms.Button okButton;
   private System.Windows.Forms.Button cancelButton;
   private System.Windows.Forms.Label descriptionAreaEscort;
   private List<ComboItem> listComparator = new List<ComboItem>(3);

   /// <summary>
   /// postTree is created before InitializeComponent, which sets its properties and adds it but
   /// does not create it.
   /// </summary>
   internal OptionsPanel()
   {
      this.postTree = new PostTreeView();
      InitializeComponent();
      this.listComparator.Add(new ComboItem(StringResources.LookupString(1782638547), 
         StringResources.LookupString(1782687584)));
      this.listComparator.Add(new ComboItem(StringResources.LookupString(1782638388), 
         StringResources.LookupString(1782638359)));
      this.listComparator.Add(new ComboItem(StringResources.LookupString(1782638351), 
         StringResources.LookupString(1782638441)));
      this.listComparator.Add(new ComboItem(StringResources.LookupString(1782638433), 
         StringResources.LookupString(1782638416)));
      // Binding the list makes each ComboItem one entry, shown and valued through the member names
      // set next; the first entry is selected at start.
      this.fileOpsComboBox.DataSource = listComparator;
      this.fileOpsComboBox.DisplayMember = StringResources.LookupString(1782690738);
      this.fileOpsComboBox.ValueMember = StringResources.LookupString(1782676922);
      this.fileOpsComboBox.SelectedIndex = 0;
   }
   
   protected override void Dispose( bool disposing )
   {
      if(disposing && components != null)
         components.Dispose();
      base.Dispose(disposing);
   }

   private void InitializeComponent()
   {
      this.descriptionLabel = new System.Windows.Forms.Label();
      this.fileOpsComboBox = new System.Windows.Forms.ComboBox();
      this.okButton = new System.Windows.Forms.Button();
      this.cancelButton = new System.Windows.Forms.Button();
      this.descriptionAreaEscort = new System.Windows.Forms.Label();

      this.SuspendLayout();

      this.postTree.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.postTree.Location = new System.Drawing.Point(0, 66);
      this.postTree.Name = StringResources.LookupString(1782637683);
      this.postTree.Size = new System.Drawing.Size(950, 519);
      this.postTree.TabIndex = 0;

      this.descriptionLabel.AutoSize = true;
      this.descriptionLabel.Location = new System.Drawing.Point(6, 14);
      this.descriptionLabel.Name = "comparator_description";
      this.descriptionLabel.Size = new System.Drawing.Size(143, 13);
      this.descriptionLabel.TabIndex = 1;
      this.descriptionLabel.Text = "Манилен:ak_";

      this.fileOpsComboBox.FormattingEnabled = true;
      this.fileOpsComboBox.Location = new System.Drawing.Point(155, 11);
      this.fileOpsComboBox.Name = "comparator";
      this.fileOpsComboBox.Size = new System.Drawing.Size(203, 21);
      this.fileOpsComboBox.TabIndex = 2;

      this.okButton.Location = new System.Drawing.Point(364, 11);
      this.okButton.Name = "buttonOK";
      this.okButton.Size = new System.Drawing.Size(58, 29);
      this.okButton.TabIndex = 3;
      this.okButton.Text = "OK";
      this.okButton.UseVisualStyleBackColor = true;
      this.okButton.Click += new EventHandler(okButton_click);

      this.cancelButton.Location = new System.Drawing.Point(443, 11);
      this.cancelButton.Name = "cancel_button_comparator";
      this.cancelButton.Size = new System.Drawing.Size(85, 29);
      this.cancelButton.TabIndex = 3;
      this.cancelButton.Text = "Forget it";
      this.cancelButton.UseVisualStyleBackColor = true;
      this.cancelButton.Click += new EventHandler(cancelButton_Click);

      this.descriptionAreaEscort.AutoSize = true;
      this.descriptionAreaEscort.Location = new System.Drawing.Point(6, 40);
      this.descriptionAreaEscort.Name = "selected_comparator_description";
      this.descriptionAreaEscort.Size = new System.Drawing.Size(103, 13);
      this.descriptionAreaEscort.TabIndex = 4;
      this.descriptionAreaEscort.Text = "Примечания";

      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.descriptionAreaEscort);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.fileOpsComboBox);
      this.Controls.Add(this.descriptionLabel);
      this.Controls.Add(this.postTree);
      this.Name = "DialogFileSaveLoadType";
      this.Size = new System.Drawing.Size(950, 585);
      this.Resize += new System.EventHandler(this.OptionsPanel_Resize);
      this.ResumeLayout(false);
      this.PerformLayout();
   }
   
   /// <summary>
   /// A value above 1 loads posts for that value and label; any other value loads through
   /// LoadPostsFromUrl with two resource strings. The value must parse as an integer, or int.Parse
   /// throws.
   /// </summary>
   private void okButton_click(object obj, System.EventArgs args)
   {
      ComboItem selectedPromptItem = (ComboItem)this.fileOpsComboBox.SelectedItem;
      int selectedValue = int.Parse(selectedPromptItem.Value);
      if(selectedValue > 1)
      {
         postTree.LoadPosts(selectedValue, selectedPromptItem.Text);
         return;
      }
      postTree.LoadPostsFromUrl(StringResources.LookupString(1782638408), 
         StringResources.LookupString(1782638240));
   }
   
   /// <summary>
   /// Refuses the first entry with a message. When not logged in, it opens the settings dialog on
   /// the containing form, cast to MainForm, and stops with a message if that returns false.
   /// Otherwise it shows root posts for the selected value.
   /// </summary>
   private void cancelButton_Click(object sender, System.EventArgs args)
   {
      if(this.fileOpsComboBox.SelectedIndex == 0)
      {
         MessageBox.Show(StringResources.LookupString(1782638208));
         return;
      }
      if(!AppState.isLoggedIn && 
         !ResourceInstaller.ShowSettingsDialog((MainForm)this.FindForm()))
      {
         MessageBox.Show(StringResources.LookupString(1782638301));
         return;
      }
      ComboItem selectedPromptItem = (ComboItem)this.fileOpsComboBox.SelectedItem;
      int selectedValue = int.Parse(selectedPromptItem.Value);
      postTree.ShowRootPosts(selectedValue, selectedPromptItem.Text);
   }

   /// <summary>
   /// Puts the tree back at y = 40 after each resize.
   /// </summary>
   private void OptionsPanel_Resize(object sender, System.EventArgs args)
   {
      postTree.Location = new System.Drawing.Point(0, 40);
   }
}
