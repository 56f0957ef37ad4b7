using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Help > Licence: the program's copyright notice (the licence text is not in the sources).
/// </summary>
internal sealed class LicenseDialog : Form
{
    internal LicenseDialog()
    {
        Text = "License";
        ClientSize = new Size(400, 200);
        StartPosition = FormStartPosition.CenterParent;
        TextBox text = new TextBox();
        text.Multiline = true;
        text.ReadOnly = true;
        text.Location = new Point(12, 12);
        text.Size = new Size(376, 140);
        object[] copyright = typeof(LicenseDialog).Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
        text.Text = Application.ProductName + " " + (copyright.Length > 0 ? ((AssemblyCopyrightAttribute)copyright[0]).Copyright : string.Empty);
        Button ok = new Button();
        ok.Text = "OK";
        ok.DialogResult = DialogResult.OK;
        ok.Location = new Point(313, 165);
        Controls.Add(text);
        Controls.Add(ok);
        AcceptButton = ok;
    }
}
