/*
 * Hosts a WebBrowser that fills the control below a top group box holding three link labels. The
 * browser opens on the portal page set in the designer, and each link handler loads a fixed
 * address through Navigate.
 */
using System.Windows.Forms;
using System.ComponentModel;

/// <summary>
/// Displays web pages in an embedded Internet Explorer web browser,
/// with direct links for trying out a module.
/// </summary>
public sealed class HelpBrowserControl : System.Windows.Forms.UserControl
{
    // Dependencies
    private System.ComponentModel.IContainer components;

    // Design Time Components
    private System.Windows.Forms.GroupBox groupBox1;
    /// <summary>
    /// The link labels are wired to their handlers in InitializeComponent; label1 is only
    /// explanatory text shown beside them.
    /// </summary>
    private System.Windows.Forms.LinkLabel linkLabel4;
    private System.Windows.Forms.WebBrowser webBrowser1;
    private System.Windows.Forms.LinkLabel linkLabel2;
    private System.Windows.Forms.LinkLabel linkLabel1;
    private Label label1;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public HelpBrowserControl()
    {
        // This call is required by the Windows.Forms Designer.
        InitializeComponent();
    }

    /// <summary>
    /// Releases all the Resources used by the ControlPanel.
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

    /// <summary>
    /// This code is required for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.linkLabel4 = new System.Windows.Forms.LinkLabel();
        this.webBrowser1 = new System.Windows.Forms.WebBrowser();
        this.linkLabel2 = new System.Windows.Forms.LinkLabel();
        this.linkLabel1 = new System.Windows.Forms.LinkLabel();
        this.label1 = new System.Windows.Forms.Label();
        this.groupBox1.SuspendLayout();
        this.SuspendLayout();
        // 
        // groupBox1
        // 
        this.groupBox1.Controls.Add(this.label1);
        this.groupBox1.Controls.Add(this.linkLabel1);
        this.groupBox1.Controls.Add(this.linkLabel2);
        this.groupBox1.Controls.Add(this.linkLabel4);
        this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
        this.groupBox1.Location = new System.Drawing.Point(0, 0);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Size = new System.Drawing.Size(952, 39);
        this.groupBox1.TabIndex = 0;
        this.groupBox1.TabStop = false;
        this.groupBox1.Text = "Direct Link";
        // 
        // linkLabel4
        // 
        this.linkLabel4.AutoSize = true;
        this.linkLabel4.Location = new System.Drawing.Point(9, 19);
        this.linkLabel4.Name = "linkLabel4";
        this.linkLabel4.Size = new System.Drawing.Size(59, 12);
        this.linkLabel4.TabIndex = 0;
        this.linkLabel4.TabStop = true;
        this.linkLabel4.Text = "Portal";
        this.linkLabel4.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel4_LinkClicked);
        // 
        // webBrowser1
        // 
        this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.webBrowser1.Location = new System.Drawing.Point(0, 39);
        this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
        this.webBrowser1.Name = "webBrowser1";
        this.webBrowser1.Size = new System.Drawing.Size(952, 546);
        this.webBrowser1.TabIndex = 1;
        this.webBrowser1.Url = new System.Uri("http://www.portal.example/", System.UriKind.Absolute);
        // 
        // linkLabel2
        // 
        this.linkLabel2.AutoSize = true;
        this.linkLabel2.Location = new System.Drawing.Point(74, 19);
        this.linkLabel2.Name = "linkLabel2";
        this.linkLabel2.Size = new System.Drawing.Size(95, 12);
        this.linkLabel2.TabIndex = 0;
        this.linkLabel2.TabStop = true;
        this.linkLabel2.Text = "Streaming Media";
        this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
        // 
        // linkLabel1
        // 
        this.linkLabel1.AutoSize = true;
        this.linkLabel1.Location = new System.Drawing.Point(175, 19);
        this.linkLabel1.Name = "linkLabel1";
        this.linkLabel1.Size = new System.Drawing.Size(29, 12);
        this.linkLabel1.TabIndex = 0;
        this.linkLabel1.TabStop = true;
        this.linkLabel1.Text = "Partner";
        this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(210, 19);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(389, 12);
        this.label1.TabIndex = 1;
        this.label1.Text = "Type these URLS into your AVT Video Module to try out this direct link.";
        // 
        // ControlPanel
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.webBrowser1);
        this.Controls.Add(this.groupBox1);
        this.Name = "ControlPanel";
        this.Size = new System.Drawing.Size(952, 585);
        this.groupBox1.ResumeLayout(false);
        this.groupBox1.PerformLayout();
        this.ResumeLayout(false);

    }

    private void linkLabel4_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Returns the browser to the same page it loads at startup.
        Navigate("http://www.portal.example/");
    }

    private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // The query separators are written as HTML entities, so the literal text "&amp;" is passed
        // through to the service as part of the URL.
        Navigate("http://services.portal.example/avt/getdetails?countryId=1&amp;source=Paris&amp;uniqueid=0");
    }

    private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Calls the same service as the Streaming Media link, with different countryId and source
        // values and the uniqueid passed exactly as written.
        Navigate("http://services.portal.example/avt/getdetails?countryId=23&amp;source=Partner&amp;uniqueid=UNIQUE_ID");
    }

    internal void Navigate(string url)
    {
        // Setting Url starts the navigation; the Uri constructor throws UriFormatException for a
        // string that is not an absolute URI.
        webBrowser1.Url = new System.Uri(url);
    }
}
