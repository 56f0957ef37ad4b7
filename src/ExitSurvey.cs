using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The survey offered when the program ends its use: a link to the survey page.
/// </summary>
internal sealed class ExitSurvey : Form
{
    private readonly LinkLabel link = new LinkLabel();

    internal ExitSurvey()
    {
        Text = "Survey";
        ClientSize = new Size(360, 90);
        StartPosition = FormStartPosition.CenterScreen;
        link.Location = new Point(12, 15);
        link.Size = new Size(336, 30);
        link.LinkClicked += delegate { Process.Start(link.Text); };
        Button close = new Button();
        close.Text = "Close";
        close.DialogResult = DialogResult.OK;
        close.Location = new Point(273, 55);
        Controls.Add(link);
        Controls.Add(close);
        AcceptButton = close;
    }

    /// <summary>
    /// The address of the survey page.
    /// </summary>
    internal void SetReason(string url)
    {
        link.Text = url;
    }
}
