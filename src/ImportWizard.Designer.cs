using System.ComponentModel;
using System.Windows.Forms;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

internal sealed class ImportWizard : System.Windows.Forms.Form
{	
	private int step=1;
	// 1: file;	
	// 2: file type or file part
	// 3: read text;	
	// 4: review

	private string stagedFilePath;
	private string contentText;
	private string contentKey;
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.Button nextButton;
	private System.Windows.Forms.Label titleLabel;
	private System.Windows.Forms.Label stepLabel;
	private FilePickerControl filePicker;
	private System.Windows.Forms.Button backButton;
	private ChoiceSelectorControl choiceSelector;
	private System.Windows.Forms.Button cancelButton;
	private SearchResultViewer resultViewer;
	private SourceChoiceControl sourceChoice;

	internal ImportWizard()
	{
		InitializeComponent();
	}

	internal int GetSelectedOption()
	{
		return choiceSelector.GetSelectedChoice();
	}

	internal string GetStagedFilePath()
	{
			return this.stagedFilePath;
	}
	
	internal string GetContentText()
	{
		return contentText;
	}

	internal string GetContentKey()
	{
		return this.contentKey;
	}
	
			
	private void OnNextClicked(object sender, System.EventArgs e)
	{
		if (step==1)
		{
			// first step: select file, copy file
			if (filePicker.GetPathText().Length>0)
			{
				if (filePicker.GetPathText().ToLower().EndsWith(StringResources.LookupString(1782700346)))
				{
					string fileName=filePicker.GetPathText();
					if (Path.GetFileName(fileName).IndexOf(' ')>=0)
					{
						MessageBox.Show(Path.GetFileName(fileName) + StringResources.LookupString(1782619580));
						return;
					}

					string uploadName="";
					string onlyName=Path.GetFileNameWithoutExtension(fileName);
					string type=Path.GetExtension(fileName);
					Random random=new Random();
					string randomValue=random.Next(100000,1000000).ToString();
					if (onlyName.Length<50)
						uploadName=onlyName+StringResources.LookupString(1782700482)+randomValue+type;
					else
						uploadName=onlyName.Substring(0,onlyName.Length-randomValue.Length)
							+StringResources.LookupString(1782700482)+randomValue+type;

					if (uploadName.IndexOf(StringResources.LookupString(1782694434))>=0)
					{
						MessageBox.Show(StringResources.LookupString(1782619617));
						return;
					}
					stagedFilePath=AppState.settings.tempDir+StringResources.LookupString(1782700581)+Path.GetFileName(uploadName);
					if (!File.Exists(stagedFilePath))
					{
							if (!FileCopier.CopyFile(fileName, stagedFilePath, false))
							{
								stagedFilePath="";
								// close this wizard
								DialogResult=DialogResult.Cancel;
								Close();
								return;
							}

					}
					contentKey=ResourceInstaller.PromptDownloadUrl(stagedFilePath,"");
					// move to next page
					this.filePicker.Visible=false;
					this.resultViewer.Visible=false;
					this.sourceChoice.Visible=false;
					this.choiceSelector.Visible=true;
					this.backButton.Visible=true;

					step++;
					stepLabel.Text=step.ToString();
					return;
				}
				else
				{	
					MessageBox.Show(StringResources.LookupString(1782619424),StringResources.LookupString(1782649595));
					return;
				}
			}
			else
			{	
				MessageBox.Show(StringResources.LookupString(1782619424),StringResources.LookupString(1782649595));
				return;
			}
		}
		else if (step==2)
		{
			// second step: file type or part
			int upType=this.choiceSelector.GetSelectedChoice();
			if (upType==-1)
			{
				MessageBox.Show(StringResources.LookupString(1782619393));
				return;
			}
			else if (upType==3)
			{
				// exit directly
				DialogResult=DialogResult.OK;
				Close();
				return;
			}
			else
			{
				this.sourceChoice.Visible=true;
				sourceChoice.SetFileKind(this.choiceSelector.GetSelectedChoice());

				this.resultViewer.Visible=false;
				this.filePicker.SetPathText("");
				this.choiceSelector.Visible=false;
				this.backButton.Visible=true;

				step++;
				stepLabel.Text=step.ToString();
				return;
			}
		}
		else if (step==3)
		{
			// third step: get text from document
			if (sourceChoice.GetSourceText().Length==0)
			{
				MessageBox.Show(StringResources.LookupString(1782619503),StringResources.LookupString(1782649595));
				return;
			}
			if (sourceChoice.IsFileSource())
			{
				using (System.IO.StreamReader sr=new System.IO.StreamReader(sourceChoice.GetSourceText()))
				{
					contentText=sr.ReadToEnd();
				}
			}
			else
				contentText=sourceChoice.GetSourceText();

			// normalize quotes
			contentText=TextHelper.NormalizeQuotes(contentText);
			// check non-ASCII character
			int valid=TextHelper.FindFirstNonAsciiIndex(contentText);
			if (valid>=0)
			{
				int end=contentText.Length-1;
				if (valid+10<end)
					end=valid+10;
				MessageBox.Show(StringResources.LookupString(1782619305) + contentText.Substring(valid,
					end-valid+1) + StringResources.LookupString(1782619271) + (valid+1).ToString()
					+ StringResources.LookupString(1782619379));
				return;
			}
			// remove invalid character
			StringBuilder targetText=new StringBuilder(1000);
			byte[] asciiString=Encoding.Unicode.GetBytes(contentText);
			for (int i=0; i<asciiString.Length;i++)
			{
				if (asciiString[i]>126 || asciiString[i]<32)
				{
					// keep return/linefeed char
					if (asciiString[i]==0x09)
					{
						targetText.Append(StringResources.LookupString(1782698645));
						continue;
					}
					if (asciiString[i]!=0x0A && asciiString[i]!=0x0D)
					{
						continue;
					}
				}
				targetText.Append((char)asciiString[i]);
			}
			contentText=targetText.ToString();
			//format punctuation
			contentText=TextHelper.InsertSpaceBetweenWords(contentText);
			//trim space
			Regex spaceRegex=new Regex(StringResources.LookupString(1782694506));
			contentText=spaceRegex.Replace(contentText,StringResources.LookupString(1782698645)).Trim();
	
			// parse tokens for checking purpose
			MarkerSpan[] sArray=MarkerSpan.ParseChoiceTokens(contentText,true);
			if (sArray.Length>0)
			{
				//display content
				this.resultViewer.Visible=true;
				this.filePicker.Visible=false;
				this.choiceSelector.Visible=false;
				this.sourceChoice.Visible=false;
				this.resultViewer.ShowResults(contentText,this.stagedFilePath,this.choiceSelector.GetSelectedChoice());

				step++;
				stepLabel.Text=step.ToString();

				return;
			}
			else
			{
				// display wizard done
				DialogResult=DialogResult.OK;
				Close();
				return;
			}
		}
		else
		{	
			if (MessageBox.Show(StringResources.LookupString(1782619365), StringResources.LookupString(1782619151),
				MessageBoxButtons.YesNo)==DialogResult.Yes)
			{
				DialogResult=DialogResult.OK;
				this.resultViewer.StopPlayback();
				Close();
			}
		}
	}
	
	private void OnCancelClicked(object sender, System.EventArgs e)
	{
		
		DialogResult=DialogResult.Cancel;
		resultViewer.StopPlayback();
		Close();
	}
	
	private void OnBackClicked(object sender, System.EventArgs e)
	{
		if (step==4)
		{
			this.sourceChoice.Visible=true;
			this.choiceSelector.Visible=false;
			this.resultViewer.Visible=false;
			this.filePicker.Visible=false;

			step--;
			this.stepLabel.Text=step.ToString();
		}
		else if (step==3)
		{
			this.filePicker.Visible=false;
			this.choiceSelector.Visible=true;
			this.resultViewer.Visible=false;
			this.sourceChoice.Visible=false;

			step--;
			this.stepLabel.Text=step.ToString();
		}
		else if (step==2)
		{
			this.filePicker.Visible=true;
			this.filePicker.SetPathText(this.stagedFilePath);
			this.choiceSelector.Visible=false;
			this.sourceChoice.Visible=false;
			this.resultViewer.Visible=false;
			this.backButton.Visible=false;

			step--;
			this.stepLabel.Text=step.ToString();
		}
	}
	
	private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
	{
		resultViewer.StopPlayback();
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
	System.ComponentModel.ComponentResourceManager resources=new System.ComponentModel.ComponentResourceManager(typeof(ImportWizard));
			this.nextButton=new System.Windows.Forms.Button();
			this.titleLabel=new System.Windows.Forms.Label();
			this.stepLabel=new System.Windows.Forms.Label();
			this.backButton=new System.Windows.Forms.Button();
			this.cancelButton=new System.Windows.Forms.Button();
			this.sourceChoice=new SourceChoiceControl();
			this.resultViewer=new SearchResultViewer();
			this.choiceSelector=new ChoiceSelectorControl();
			this.filePicker=new FilePickerControl();
			this.SuspendLayout();
			// 
			// button1
			// 
			resources.ApplyResources(nextButton, StringResources.LookupString(1782688288));
			this.nextButton.Name=StringResources.LookupString(1782688288);
			this.nextButton.UseVisualStyleBackColor=true;
			this.nextButton.Click+=new System.EventHandler(this.OnNextClicked);
			// 
			// label1
			// 
			resources.ApplyResources(titleLabel, StringResources.LookupString(1782619248));
			this.titleLabel.Name=StringResources.LookupString(1782619248);
			// 
			// label2
			// 
			resources.ApplyResources(stepLabel, StringResources.LookupString(1782619246));
			this.stepLabel.Name=StringResources.LookupString(1782619246);
			// 
			// button3
			// 
			resources.ApplyResources(backButton, StringResources.LookupString(1782619216));
			this.backButton.Name=StringResources.LookupString(1782619216);
			this.backButton.UseVisualStyleBackColor=true;
			this.backButton.Click+=new System.EventHandler(this.OnBackClicked);
			// 
			// button2
			// 
			this.cancelButton.DialogResult=System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(cancelButton, StringResources.LookupString(1782691519));
			this.cancelButton.Name=StringResources.LookupString(1782691519);
			this.cancelButton.UseVisualStyleBackColor=true;
			this.cancelButton.Click+=new System.EventHandler(this.OnCancelClicked);
			// 
			// radioButtonGroup1
			// 
			resources.ApplyResources(sourceChoice, StringResources.LookupString(1782619214));
			this.sourceChoice.SetFileKind(0);
			this.sourceChoice.Name=StringResources.LookupString(1782619214);
			// 
			// listenIntro1
			// 
			resources.ApplyResources(resultViewer, StringResources.LookupString(1782620086));
			this.resultViewer.Name=StringResources.LookupString(1782620086);
			// 
			// researchType1
			// 
			resources.ApplyResources(choiceSelector, StringResources.LookupString(1782620061));
			this.choiceSelector.Name=StringResources.LookupString(1782620061);
			this.choiceSelector.SetSelectedChoice(-1);
			// 
			// fileOperation1
			// 
			this.filePicker.SetPathText("");
			resources.ApplyResources(filePicker, StringResources.LookupString(1782620155));
			this.filePicker.Name=StringResources.LookupString(1782620155);
			this.filePicker.SetStatusText(StringResources.LookupString(1782620140));
			// 
			// ImportWizard
			// 
			resources.ApplyResources(this, StringResources.LookupString(1782690873));
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.sourceChoice);
			this.Controls.Add(this.resultViewer);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.choiceSelector);
			this.Controls.Add(this.filePicker);
			this.Controls.Add(this.stepLabel);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.backButton);
			this.Controls.Add(this.nextButton);
			this.Name=StringResources.LookupString(1782619950);
			this.FormClosing+=new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
}
#endregion
}
