using System.ComponentModel;
using System.Windows.Forms;
using System;
using AudioText.FileService;
using System.Web.Services.Protocols;

internal sealed class ProfileEditDialog : System.Windows.Forms.Form
{
private bool localOnly;
private MainForm mainForm;
private System.ComponentModel.IContainer components;
private System.Windows.Forms.Label introLabel;
private System.Windows.Forms.TextBox introTextBox;
private System.Windows.Forms.Button saveButton;
private System.Windows.Forms.Button cancelButton;
private System.Windows.Forms.Label gradeLabel;
private System.Windows.Forms.ComboBox gradeComboBox;
private System.Windows.Forms.Label emptyLabel;
private System.Windows.Forms.ComboBox accentComboBox;
private System.Windows.Forms.Label accentLabel;
private System.Windows.Forms.Label needHelpLabel;
private System.Windows.Forms.ComboBox needHelpComboBox;

internal ProfileEditDialog(bool localOnly, int grade, int accent, int major, int need, string introduction, MainForm mainForm) {
		InitializeComponent();
		this.localOnly = localOnly;
		this.mainForm = mainForm;
		int gradeId=grade, accentId=accent, majorId=major, needId=need;
		string intro=introduction;

		// add data to combo
		DatabaseAccess.LoadSettingLists();
		if (AppState.failedItems == null)
		{
			// should not come to here
			DatabaseAccess.LoadSettingLists();
		}
		gradeComboBox.DataSource = AppState.pendingItems;
		gradeComboBox.DisplayMember = StringResources.LookupString(1782690738);
		gradeComboBox.ValueMember = StringResources.LookupString(1782676922);
		accentComboBox.DataSource = AppState.completedItems;
		accentComboBox.DisplayMember = StringResources.LookupString(1782690738);
		accentComboBox.ValueMember = StringResources.LookupString(1782676922);

		needHelpComboBox.DataSource = AppState.skippedItems;
		needHelpComboBox.DisplayMember = StringResources.LookupString(1782690738);
		needHelpComboBox.ValueMember = StringResources.LookupString(1782676922);

		// display info
		// query or modify from database
		if (gradeId>0 || accentId>0 || majorId!=1)
		{
			string gradeIdString=gradeId.ToString();
			for (int i=0;i<AppState.pendingItems.Count; i++)
			{
				if (gradeIdString.Equals(AppState.pendingItems[i].Value))
				{
					gradeComboBox.SelectedIndex=i;
					break;
				}
			}
			string accentIdString=accentId.ToString();
			for (int i=0;i<AppState.completedItems.Count; i++)
			{
				if (accentIdString.Equals(AppState.completedItems[i].Value))
				{
					accentComboBox.SelectedIndex=i;
					break;
				}
			}
			string needIdString=needId.ToString();
			for (int i=0;i<AppState.skippedItems.Count; i++)
			{
				if (needIdString.Equals(AppState.skippedItems[i].Value))
				{
					needHelpComboBox.SelectedIndex=i;
					break;
				}
			}
			introTextBox.Text=intro;
		}
			// upload: get data from web service
		else if (!localOnly)
		{
			try
			{
				FileService service=new FileService();
				service.CookieContainer = AppState.cookieJar;
				AGMHIntroduction fields;
				fields=service.GetSearchableFields(AppState.selectedIndex);
				accentId=fields.AccentID;
				majorId=fields.MajorID;
				gradeId=fields.GradeID;
				needId=fields.NeedHelpID;
				intro=fields.Introduction;
				for (int i=0; i<gradeComboBox.Items.Count; i++)
				{
					if (gradeId==Int32.Parse(((ComboItem)gradeComboBox.Items[i]).Value))
					{
						gradeComboBox.SelectedIndex=i;
						break;
					}
				}
				for (int i=0; i<accentComboBox.Items.Count; i++)
				{
					if (accentId==Int32.Parse(((ComboItem)accentComboBox.Items[i]).Value))
					{
						accentComboBox.SelectedIndex=i;
						break;
					}
				}
				for (int i=0; i<needHelpComboBox.Items.Count; i++)
				{
					if (needId==Int32.Parse(((ComboItem)needHelpComboBox.Items[i]).Value))
					{
						needHelpComboBox.SelectedIndex=i;
						break;
					}
				}
				introTextBox.Text=intro;
			}
			catch (SoapException ex)
			{
				throw new ApplicationException(StringResources.LookupString(1782637433)+ex.Message);
			}
		}
		// if the current user is not the owner of the searchable info, disable all the fields
		if (AppState.userAgent==null || (AppState.rootName!=null && AppState.rootName.Length>0 &&
			!AppState.userAgent.Equals(AppState.rootName)))
		{
			accentComboBox.Enabled=false;
			gradeComboBox.Enabled=false;
			introTextBox.Enabled=false;
			saveButton.Enabled=false;
			needHelpComboBox.Enabled=false;
		}
		if (localOnly)
		{
			saveButton.Text=StringResources.LookupString(1782674336);
		}
	}
	

	internal int SelectedGradeId()
	{
		return Int32.Parse(((ComboItem)gradeComboBox.SelectedItem).Value);
	}

	internal int SelectedAccentId()
	{
		return Int32.Parse(((ComboItem)accentComboBox.SelectedItem).Value);
	}

	internal string GetNotes()
	{
		return introTextBox.Text.Trim();
	}

	internal int SelectedNeedHelpId()
	{
		return Int32.Parse(((ComboItem)needHelpComboBox.SelectedItem).Value);
	}
		
	private void OnCancelClicked(object sender, System.EventArgs e)
	{
		DialogResult=DialogResult.Cancel;
		Close();
	}
	
	private void OnSaveClicked(object sender, System.EventArgs e)
	{
		// update
		if (!localOnly)
		{
			if (MessageBox.Show(StringResources.LookupString(1782637412))==DialogResult.OK)
			{
				try
				{
					FileService service=new FileService();
					service.CookieContainer = AppState.cookieJar;
					service.UpdateSearchableFields(AppState.selectedIndex, this.SelectedGradeId(), this.SelectedAccentId(), 0
					         , this.GetNotes().Trim(), this.SelectedNeedHelpId());
					MessageBox.Show(StringResources.LookupString(1782637227));
					AppState.zeroIndex=this.SelectedGradeId();
					AppState.pendingCount=this.SelectedAccentId();
					AppState.selectedValue=this.GetNotes();
					AppState.baseVersion=this.SelectedNeedHelpId();
					
					this.mainForm.GetScorePanel().RefreshCurrentRow();
				}
				catch (SoapException ex)
				{
					MessageBox.Show(StringResources.LookupString(1782637201) + ex.Message);
					return;
				}
			}
		}
		else
		{
			AppState.zeroIndex=this.SelectedGradeId();
			AppState.pendingCount=this.SelectedAccentId();
			AppState.selectedValue=this.GetNotes();
			AppState.baseVersion=this.SelectedNeedHelpId();
		}
		DialogResult=DialogResult.OK;
		Close();
	}
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
#region Windows Form Designer generated
private void InitializeComponent()
{
			this.introLabel=new System.Windows.Forms.Label();
			this.introTextBox=new System.Windows.Forms.TextBox();
			this.saveButton=new System.Windows.Forms.Button();
			this.cancelButton=new System.Windows.Forms.Button();
			this.gradeLabel=new System.Windows.Forms.Label();
			this.gradeComboBox=new System.Windows.Forms.ComboBox();
			this.emptyLabel=new System.Windows.Forms.Label();
			this.accentComboBox=new System.Windows.Forms.ComboBox();
			this.accentLabel=new System.Windows.Forms.Label();
			this.needHelpLabel=new System.Windows.Forms.Label();
			this.needHelpComboBox=new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.introLabel.AutoSize=true;
			this.introLabel.Location=new System.Drawing.Point(12, 104);
			this.introLabel.Name=StringResources.LookupString(1782637305);
			this.introLabel.Size=new System.Drawing.Size(63, 13);
			this.introLabel.TabIndex=0;
			this.introLabel.Text=StringResources.LookupString(1782632990);
			// 
			// textBox1
			// 
			this.introTextBox.Location=new System.Drawing.Point(86, 104);
			this.introTextBox.Multiline=true;
			this.introTextBox.Name=StringResources.LookupString(1782637295);
			this.introTextBox.Size=new System.Drawing.Size(472, 83);
			this.introTextBox.TabIndex=1;
			// 
			// button1
			// 
			this.saveButton.Location=new System.Drawing.Point(111, 208);
			this.saveButton.Name=StringResources.LookupString(1782637269);
			this.saveButton.Size=new System.Drawing.Size(113, 36);
			this.saveButton.TabIndex=3;
			this.saveButton.Text=StringResources.LookupString(1782666564);
			this.saveButton.UseVisualStyleBackColor=true;
			this.saveButton.Click+=new System.EventHandler(this.OnSaveClicked);
			// 
			// button2
			// 
			this.cancelButton.DialogResult=System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location=new System.Drawing.Point(374, 208);
			this.cancelButton.Name=StringResources.LookupString(1782691519);
			this.cancelButton.Size=new System.Drawing.Size(113, 36);
			this.cancelButton.TabIndex=3;
			this.cancelButton.Text=StringResources.LookupString(1782691503);
			this.cancelButton.UseVisualStyleBackColor =true;
			this.cancelButton.Click+=new System.EventHandler(this.OnCancelClicked);
			// 
			// label9
			// 
			this.gradeLabel.AutoSize=true;
			this.gradeLabel.Location=new System.Drawing.Point(26, 26);
			this.gradeLabel.Name=StringResources.LookupString(1782637253);
			this.gradeLabel.Size =new System.Drawing.Size(33, 13);
			this.gradeLabel.TabIndex=0;
			this.gradeLabel.Text=StringResources.LookupString(1782633024);
			// 
			// comboBox6
			// 
			this.gradeComboBox.FormattingEnabled =true;
			this.gradeComboBox.Location=new System.Drawing.Point(87, 23);
			this.gradeComboBox.Name=StringResources.LookupString(1782637098);
			this.gradeComboBox.Size=new System.Drawing.Size(189, 21);
			this.gradeComboBox.TabIndex=2;
			// 
			// label2
			// 
			this.emptyLabel.AutoSize=true;
			this.emptyLabel.Location=new System.Drawing.Point(26, 16);
			this.emptyLabel.Name=StringResources.LookupString(1782637075);
			this.emptyLabel.Size=new System.Drawing.Size(0, 13);
			this.emptyLabel.TabIndex=0;
			// 
			// cCPISEF0
			// 
			this.accentComboBox.FormattingEnabled=true;
			this.accentComboBox.Location =new System.Drawing.Point(374, 22);
			this.accentComboBox.Name =StringResources.LookupString(1782632095);
			this.accentComboBox.Size=new System.Drawing.Size(184, 21);
			this.accentComboBox.TabIndex=2;
			// 
			// label6
			// 
			this.accentLabel.AutoSize=true;
			this.accentLabel.Location=new System.Drawing.Point(289, 26);
			this.accentLabel.Name=StringResources.LookupString(1782632271);
			this.accentLabel.Size=new System.Drawing.Size(41, 13);
			this.accentLabel.TabIndex=0;
			this.accentLabel.Text=StringResources.LookupString(1782631811);
			// 
			// label8
			// 
			this.needHelpLabel.AutoSize=true;
			this.needHelpLabel.Location=new System.Drawing.Point(275, 65);
			this.needHelpLabel.Name=StringResources.LookupString(1782637063);
			this.needHelpLabel.Size =new System.Drawing.Size(93, 13);
			this.needHelpLabel.TabIndex=0;
			this.needHelpLabel.Text=StringResources.LookupString(1782632346);
			// 
			// comboBox1
			// 
			this.needHelpComboBox.FormattingEnabled=true;
			this.needHelpComboBox.Location=new System.Drawing.Point(374, 62);
			this.needHelpComboBox.Name=StringResources.LookupString(1782637173);
			this.needHelpComboBox.Size=new System.Drawing.Size(184, 21);
			this.needHelpComboBox.TabIndex =2;
			// 
			// SearchFieldSetting
			// 
			this.AutoScaleDimensions=new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize=new System.Drawing.Size(586, 271);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.needHelpComboBox);
			this.Controls.Add(this.accentComboBox);
			this.Controls.Add(this.gradeComboBox);
			this.Controls.Add(this.introTextBox);
			this.Controls.Add(this.emptyLabel);
			this.Controls.Add(this.introLabel);
			this.Controls.Add(this.needHelpLabel);
			this.Controls.Add(this.accentLabel);
			this.Controls.Add(this.gradeLabel);
			this.Name=StringResources.LookupString(1782637155);
			this.Text=StringResources.LookupString(1782637142);
			this.ResumeLayout(false);
			this.PerformLayout();

}
#endregion
}
