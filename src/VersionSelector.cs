/*
 * User control that lists version entries from XML elements in a combo box and shows the chosen
 * entry's tip below it. LoadVersions must run before a selection is read, because it sets
 * versionPair. After that, the change handler keeps versionPair and the tip in step with the
 * user's choice.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

internal sealed partial class VersionSelector : System.Windows.Forms.UserControl {

    private ToolTip toolTip;
    private VersionItem versionPair;
    private List<System.Xml.XmlElement> versionElements;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ComboBox versionComboBox;
    private System.Windows.Forms.Label tipLabel;

    internal VersionSelector() {
        InitializeComponent();
        versionComboBox.SelectedIndexChanged += new System.EventHandler(OnSelectedVersionChanged);
    }

    internal void SetToolTip(ToolTip toolTip) {
        this.toolTip = toolTip;
    }

    /// <summary>
    /// Throws NullReferenceException until LoadVersions has set versionPair.
    /// </summary>
    internal int GetSelectedVersion() {
        return versionPair.Version;
    }

    internal int GetSelectedParentVersion() {
        return versionPair.ParentVersion;
    }

    internal List<System.Xml.XmlElement> GetVersionElements() {
        return versionElements;
    }

    internal void LoadVersions( System.Collections.Generic.List<System.Xml.XmlElement> reciters, bool datesSelected ) {
        List<VersionItem> pairs = new List<VersionItem>(10);

        versionElements = reciters;

        // The DataSource is unbound first because WinForms does not allow Items to change while a
        // DataSource is set.
        versionComboBox.DataSource = null;
        versionComboBox.Items.Clear();
        if (versionElements != null) {
            // Elements are added last to first, so A, B, C appear as C, B, A followed by the fixed
            // entry, and C is selected. int.Parse throws on an attribute that is not an integer.
            for (int i = GetVersionElements().Count-1; i >= 0; i--) {
                XmlElement element = GetVersionElements()[i];

                int version = int.Parse(element.Attributes[StringResources.LookupString(1782687552)].Value);
                int parentVersion = int.Parse(element.Attributes[StringResources.LookupString(1782663675)].Value);
                string comboBoxDisplay = element.Attributes[StringResources.LookupString(1782685885)].Value;

                pairs.Add(new VersionItem(version, parentVersion, comboBoxDisplay));
            }
            // When a list is given, the flag is cleared, so the second message appears only when
            // reciters is null and datesSelected is true.
            datesSelected = false;
        }

        if (!datesSelected) {
            pairs.Add(
                new VersionItem(
                    1,
                    1,
                    "No Recitation under Your Cursor Is Currently Being Played."
                )
            );
        } else {
            pairs.Add(
                new VersionItem(
                    1,
                    1,
                    "Recitations with The Date of Last Modification In Your Local File Are Selected."
                ) 
            );
        }
        versionComboBox.DataSource = pairs;
        versionComboBox.DisplayMember = "Text";
        versionComboBox.ValueMember = "Value";
        versionComboBox.SelectedIndex = 0;
        // Read directly because the handler ignores lists with fewer than two entries, such as the
        // fixed entry alone.
        versionPair = (VersionItem)versionComboBox.SelectedItem;
        tipLabel.Text = versionPair.Tip();
    }

    private void OnSelectedVersionChanged( object sender, System.EventArgs e ) {
        if (versionComboBox.SelectedIndex < 0)
            return;
        // With fewer than two entries there is no choice to follow, and LoadVersions sets
        // versionPair itself.
        if (versionComboBox.Items.Count < 2)
            return;
        versionPair = (VersionItem)versionComboBox.SelectedItem;
        tipLabel.Text = versionPair.Tip();
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent() {
        versionComboBox = new System.Windows.Forms.ComboBox();
        tipLabel = new System.Windows.Forms.Label();
        SuspendLayout();
        versionComboBox.Dock = System.Windows.Forms.DockStyle.Top;
        versionComboBox.FormattingEnabled = true;
        versionComboBox.Location = new System.Drawing.Point(0, 0);
        versionComboBox.Name = StringResources.LookupString(1782674141);
        versionComboBox.Size = new System.Drawing.Size(156, 21);
        versionComboBox.TabIndex = 23;
        tipLabel.BackColor = System.Drawing.SystemColors.Control;
        tipLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
        tipLabel.Location = new System.Drawing.Point(0, 27);
        tipLabel.Name = StringResources.LookupString(1782674124);
        tipLabel.Size = new System.Drawing.Size(156, 34);
        tipLabel.TabIndex = 22;
        tipLabel.Text = StringResources.LookupString(1782700939);
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        Controls.Add(versionComboBox);
        Controls.Add(tipLabel);
        Name = StringResources.LookupString(1782673972);
        Size = new System.Drawing.Size(156, 61);
        ResumeLayout(false);
    }

    private sealed partial class VersionItem {
        private int version;
        private int parentVersion;
        private string text;

        /// <summary>
        /// Stores a version, its parent version and display text, all fixed at construction.
        /// </summary>
        internal VersionItem(int version, int parentVersion, string text) {
            this.version = version;
            this.parentVersion = parentVersion;
            this.text = text;
        }
        public int Version {
            get { return version; }
        }
        public int ParentVersion {
            get { return parentVersion; }
        }
    }
}
