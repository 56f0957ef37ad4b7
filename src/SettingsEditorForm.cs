using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Edits the entries of a list box of the annotation editor, one a line.
/// </summary>
internal sealed class SettingsEditorForm : Form
{
    internal SettingsEditorForm(ListBox list)
    {
        Text = "Edit";
        ClientSize = new Size(300, 220);
        TextBox text = new TextBox();
        text.Multiline = true;
        text.ScrollBars = ScrollBars.Vertical;
        text.Location = new Point(12, 12);
        text.Size = new Size(276, 160);
        foreach (object item in list.Items)
            text.AppendText(item + "\r\n");
        Button ok = new Button();
        ok.Text = "OK";
        ok.Location = new Point(213, 185);
        ok.Click += delegate
        {
            list.Items.Clear();
            foreach (string line in text.Lines)
            {
                if (line.Trim().Length > 0)
                    list.Items.Add(line.Trim());
            }
            DialogResult = DialogResult.OK;
        };
        Controls.Add(text);
        Controls.Add(ok);
        AcceptButton = ok;
    }
}
