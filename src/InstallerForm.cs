using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// Tools > Install: the databases the server offers that are not on this machine yet.
/// </summary>
internal sealed class InstallerForm : Form
{
    private readonly ListBox list = new ListBox();

    internal InstallerForm(MainForm owner)
    {
        Owner = owner;
        Text = "Install";
        ClientSize = new Size(360, 240);
        list.Dock = DockStyle.Fill;
        Controls.Add(list);
        Load += OnLoad;
    }

    private void OnLoad(object sender, EventArgs e)
    {
        try
        {
            foreach (XmlNode node in ServiceHelper.FindMissingFileNodes())
                list.Items.Add(node.Attributes["agmhid"].Value);
        }
        catch (Exception ex)
        {
            Logger.LogError("Install", ex);
            MessageBox.Show(ex.Message);
        }
    }
}
