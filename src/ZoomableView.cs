/*
 * Wraps a WaveformView with two zoom buttons that scale it by reciprocal factors, and keeps the
 * buttons in a strip below the view on resize. The constructor passes this control to the view as
 * its settings after InitializeComponent has set them to null, so that order must stay.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;



/// <summary>
/// Hosts a waveform view with zoom buttons.
/// </summary>
internal sealed class ZoomableView : UserControl
{
	#region Variables

	private WaveformView waveformView;
	private Button zoomInButton;
	private Button zoomOutButton;
	private System.ComponentModel.Container components;
	#endregion

	internal ZoomableView()
	{
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();
		waveformView.SetSettings(this);
	}

	#region Cleanup
	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing && components != null)
			components.Dispose();

		base.Dispose( disposing );
	}
	#endregion

	#region Generated Code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZoomableView));
		this.zoomInButton = new System.Windows.Forms.Button();
		this.zoomOutButton = new System.Windows.Forms.Button();
		this.waveformView = new WaveformView();
		this.SuspendLayout();
		// 
		// zoomInButton
		// 
		this.zoomInButton.Image = ((System.Drawing.Image)(resources.GetObject(StringResources.LookupString(1782643227))));
		this.zoomInButton.Location = new System.Drawing.Point(0, 124);
		this.zoomInButton.Name = StringResources.LookupString(1782643201);
		this.zoomInButton.Size = new System.Drawing.Size(23, 23);
		this.zoomInButton.TabIndex = 1;
		this.zoomInButton.UseVisualStyleBackColor = true;
		this.zoomInButton.Click += new System.EventHandler(this.OnZoomInClick);
		// 
		// zoomOutButton
		// 
		this.zoomOutButton.Image = Images.GetBitmap12();
		this.zoomOutButton.Location = new System.Drawing.Point(22, 124);
		this.zoomOutButton.Name = StringResources.LookupString(1782643313);
		this.zoomOutButton.Size = new System.Drawing.Size(23, 23);
		this.zoomOutButton.TabIndex = 1;
		this.zoomOutButton.UseVisualStyleBackColor = true;
		this.zoomOutButton.Click += new System.EventHandler(this.OnZoomOutClick);
		// 
		// waveformView
		// 
		this.waveformView.BackColor = System.Drawing.SystemColors.Window;
		this.waveformView.SetSignal(null);
		this.waveformView.SetSeekTime(-1);
		this.waveformView.LoadFile(null);
		this.waveformView.ForeColor = System.Drawing.SystemColors.WindowText;
		this.waveformView.SetHost(null);
		this.waveformView.Location = new System.Drawing.Point(0, 0);
		this.waveformView.Name = StringResources.LookupString(1782643296);
		this.waveformView.Size = new System.Drawing.Size(360, 122);
		this.waveformView.TabIndex = 0;
		this.waveformView.SetSettings(null);
		// 
		// ZoomableView
		// 
		this.BackColor = System.Drawing.SystemColors.GrayText;
		this.Controls.Add(this.zoomOutButton);
		this.Controls.Add(this.zoomInButton);
		this.Controls.Add(this.waveformView);
		this.Name = StringResources.LookupString(1782643280);
		this.Size = new System.Drawing.Size(360, 147);
		this.Resize += new System.EventHandler(this.OnViewResize);
		this.ResumeLayout(false);
	}
	#endregion

	#region Methods

	/// <summary>
	/// Zooming in by 1.5 and out by 2/3 cancel each other: one click of each gives a net factor of
	/// 1.5 × 2/3 = 1.
	/// </summary>
	private void OnZoomInClick(object sender, System.EventArgs e)
	{
		waveformView.Zoom(1.5);
	}

	private void OnNoOpClick(object sender, System.EventArgs e)
	{
		waveformView.NoOp();
	}

	/// <summary>
	/// At the default height of 147, the view gets 125 pixels and each button's top moves to 123,
	/// so the buttons overlap the view by two pixels.
	/// </summary>
	private void OnViewResize(object sender, System.EventArgs e)
	{
		ZoomableView view = (ZoomableView)sender;
		waveformView.Width = view.Size.Width;
		waveformView.Height = (view.Height - 22);
		for (int index=0; index < view.Controls.Count; index++)
		{
			if (view.Controls[index] is Button)
				view.Controls[index].Top = view.Height -24;
		}
	}

	private void OnZoomOutClick(object sender, System.EventArgs e)
	{
		waveformView.Zoom(2.0d/3.0d);
	}
	/// <summary>
	/// Returns the hosted instance itself, so callers act on the same view the buttons zoom.
	/// </summary>
	internal WaveformView GetWaveformView()
	{
		return waveformView;
	}

	#endregion

	#region Accessors

	internal void LoadFile(string fileName)
	{
		waveformView.LoadFile(fileName);
	}
	internal void SetHost(EditableListView host)
	{
		waveformView.SetHost(host);
	}

	#endregion
}
