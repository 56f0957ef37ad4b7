/*
 * Window whose only control is a browser filling it, and Navigate points that browser at a URL.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// Form that hosts a web browser.
/// </summary>
public sealed class BrowserForm : System.Windows.Forms.Form {
#region Fields 

   private System.ComponentModel.IContainer components;
   private System.Windows.Forms.WebBrowser browser;
#endregion Fields 

#region Constructors 

   /// <summary>
   /// Initializes a new instance of the <see cref="BrowserForm"/> class.
   /// </summary>
   public BrowserForm() {
      InitializeComponent();
   }

   /// <summary>
   /// Clean up any resources being used.
   /// </summary>
   protected override void Dispose(bool disposing) {
      if (disposing && components != null)
         components.Dispose();
      base.Dispose(disposing);
   }

   private void InitializeComponent() {
      browser = new System.Windows.Forms.WebBrowser();
      SuspendLayout();
      // 
      // browser
      // 
      browser.Dock = System.Windows.Forms.DockStyle.Fill;
      browser.Location = new System.Drawing.Point(0, 0);
      browser.MinimumSize = new System.Drawing.Size(20, 20);
      browser.Name = "browser";
      browser.Size = new System.Drawing.Size(292, 271);
      browser.TabIndex = 0;
      // 
      // HelpForm
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(292, 271);
      Controls.Add(browser);
      Name = "HelpForm";
      Text = "HelpForm";
      ResumeLayout(false);
   }
#endregion Methods 

#region Methods 

   /// <summary>
   /// new Uri throws on a null, relative or malformed string, so url must be an absolute address.
   /// </summary>
   public void Navigate( string url ) {
      browser.Url = new Uri(url);
   }

#endregion Methods 


}
