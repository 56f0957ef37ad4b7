using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Help > About: the program's name and version.
/// </summary>
internal sealed class AboutDialog : Form
{
    internal AboutDialog()
    {
        Text = "About";
        ClientSize = new Size(300, 100);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        Label label = new Label();
        label.Text = Application.ProductName + " " + GetVersionText();
        label.Location = new Point(12, 15);
        label.AutoSize = true;
        Button ok = new Button();
        ok.Text = "OK";
        ok.DialogResult = DialogResult.OK;
        ok.Location = new Point(210, 65);
        Controls.Add(label);
        Controls.Add(ok);
        AcceptButton = ok;
    }

    /// <summary>
    /// The version of the running program.
    /// </summary>
    internal string GetVersionText()
    {
        return typeof(AboutDialog).Assembly.GetName().Version.ToString();
    }
}
