using System.ComponentModel;
using System.Windows.Forms;
using System;

internal sealed class SearchResultViewer : System.Windows.Forms.UserControl
{
	private MarkerSpan[] spans;
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.Label selectionLabel;
	private System.Windows.Forms.ListBox spanListBox;
	private System.Windows.Forms.Label contentLabel;
	private System.Windows.Forms.Label hintLabel;
	private System.Windows.Forms.RichTextBox contentTextBox;
	private AxWMPLib.AxWindowsMediaPlayer mediaPlayer;

	internal SearchResultViewer()
	{
		InitializeComponent();
	}
	
	internal void ShowResults(string content, string fileName, int kind)
	{
		this.mediaPlayer.URL=fileName;
		contentTextBox.Text=content;
		spanListBox.Items.Clear();
		if (kind==2)
			spans=MarkerSpan.ParseBracketTags(this.contentTextBox.Text, false);
		else
			spans=MarkerSpan.ParseChoiceTokens(this.contentTextBox.Text, false);
		Array.Sort(spans);
		foreach (MarkerSpan span in spans)
		{
			spanListBox.Items.Add(span.Text);
		}
	}
	
	private void OnSpanSelected(object sender, System.EventArgs e)
	{
		if (contentTextBox.Text.Length==0)
		{
			throw new NullReferenceException(StringResources.LookupString(1782661531));
		}
		contentTextBox.HideSelection=false;
		
		int index=spanListBox.SelectedIndex;
		if (index<0)
			return;
		// highlight text
		contentTextBox.Select(spans[index].Start, spans[index].Text.Length);
		selectionLabel.Text=StringResources.LookupString(1782661629) + spans[index].Category;
		
	}

	internal void StopPlayback()
	{
		if (mediaPlayer.playState==WMPLib.WMPPlayState.wmppsPlaying)
		{
			mediaPlayer.Ctlcontrols.stop();
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources=new System.ComponentModel.ComponentResourceManager(typeof(SearchResultViewer));
			this.selectionLabel=new System.Windows.Forms.Label();
			this.spanListBox=new System.Windows.Forms.ListBox();
			this.contentLabel=new System.Windows.Forms.Label();
			this.hintLabel=new System.Windows.Forms.Label();
			this.contentTextBox=new System.Windows.Forms.RichTextBox();
			this.mediaPlayer=new AxWMPLib.AxWindowsMediaPlayer();
			((System.ComponentModel.ISupportInitialize)(this.mediaPlayer)).BeginInit();
			this.SuspendLayout();
			// 
			// selectionLabel
			// 
			this.selectionLabel.AutoSize=true;
			this.selectionLabel.Font=new System.Drawing.Font(StringResources.LookupString(1782690845), 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.selectionLabel.Location=new System.Drawing.Point(24, 149);
			this.selectionLabel.Name=StringResources.LookupString(1782661594);
			this.selectionLabel.Size=new System.Drawing.Size(286, 16);
			this.selectionLabel.TabIndex=15;
			this.selectionLabel.Text=StringResources.LookupString(1782661581);
			// 
			// spanListBox
			// 
			this.spanListBox.FormattingEnabled=true;
			this.spanListBox.Location=new System.Drawing.Point(24, 168);
			this.spanListBox.Name=StringResources.LookupString(1782661405);
			this.spanListBox.RightToLeft=System.Windows.Forms.RightToLeft.No;
			this.spanListBox.Size=new System.Drawing.Size(487, 121);
			this.spanListBox.TabIndex=14;
			this.spanListBox.SelectedIndexChanged +=new System.EventHandler(this.OnSpanSelected);
			// 
			// contentLabel
			// 
			this.contentLabel.AutoSize=true;
			this.contentLabel.Font=new System.Drawing.Font(StringResources.LookupString(1782690845), 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.contentLabel.Location=new System.Drawing.Point(24, 11);
			this.contentLabel.Name=StringResources.LookupString(1782661388);
			this.contentLabel.Size=new System.Drawing.Size(55, 16);
			this.contentLabel.TabIndex=13;
			this.contentLabel.Text=StringResources.LookupString(1782661489);
			// 
			// hintLabel
			// 
			this.hintLabel.Font=new System.Drawing.Font(StringResources.LookupString(1782690845), 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.hintLabel.Location=new System.Drawing.Point(517, 30);
			this.hintLabel.Name=StringResources.LookupString(1782661473);
			this.hintLabel.RightToLeft=System.Windows.Forms.RightToLeft.No;
			this.hintLabel.Size=new System.Drawing.Size(103, 228);
			this.hintLabel.TabIndex=16;
			this.hintLabel.Text=StringResources.LookupString(1782661471);
			// 
			// contentTextBox
			// 
			this.contentTextBox.Location=new System.Drawing.Point(24, 30);
			this.contentTextBox.Name=StringResources.LookupString(1782688984);
			this.contentTextBox.ReadOnly=true;
			this.contentTextBox.RightToLeft=System.Windows.Forms.RightToLeft.No;
			this.contentTextBox.ScrollBars=System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.contentTextBox.Size=new System.Drawing.Size(487, 58);
			this.contentTextBox.TabIndex=17;
			this.contentTextBox.Text="";
			// 
			// mediaPlayer
			// 
			((AxWMPLib.AxWindowsMediaPlayer)(this.mediaPlayer)).Enabled=true;
			this.mediaPlayer.Location=new System.Drawing.Point(24, 93);
			this.mediaPlayer.Name=StringResources.LookupString(1782661357);
			((AxWMPLib.AxWindowsMediaPlayer)(this.mediaPlayer)).OcxState=((System.Windows.Forms.AxHost.State)(resources.GetObject(StringResources.LookupString(1782661334))));
			this.mediaPlayer.Size=new System.Drawing.Size(487, 44);
			this.mediaPlayer.TabIndex=18;
			// 
			// SearchResultViewer
			// 
			this.AutoScaleDimensions=new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mediaPlayer);
			this.Controls.Add(this.contentTextBox);
			this.Controls.Add(this.hintLabel);
			this.Controls.Add(this.selectionLabel);
			this.Controls.Add(this.spanListBox);
			this.Controls.Add(this.contentLabel);
			this.Name=StringResources.LookupString(1782661162);
			this.RightToLeft=System.Windows.Forms.RightToLeft.Yes;
			this.Size=new System.Drawing.Size(630, 298);
			((System.ComponentModel.ISupportInitialize)(this.mediaPlayer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
	}

	#endregion
}
