using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// Tools > Packages: the packages that are missing or differ from the list, by their file name.
/// </summary>
internal sealed class PackageListForm : Form
{
    private readonly ListBox list = new ListBox();

    internal PackageListForm(MainForm owner)
    {
        Owner = owner;
        Text = "Packages";
        ClientSize = new Size(360, 240);
        list.Dock = DockStyle.Fill;
        Controls.Add(list);
    }

    internal void LoadPackages(ArrayList packages)
    {
        list.Items.Clear();
        foreach (XmlNode package in packages)
            list.Items.Add(package.Attributes[StringResources.LookupString(1782692166)].Value);
    }
}
