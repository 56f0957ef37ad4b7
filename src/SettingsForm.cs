/*
 * Edits the application settings in a dialog. The constructor copies an AppSettings object into
 * the controls. OK parses the controls back into the shared AppState.settings and saves them,
 * while Cancel closes without writing them. Browse can move the storage folder into another
 * directory, which changes AppState.settings.storageFolder at once. A helper button fills the port
 * box from FileCopier.FindFreePort.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal sealed class SettingsForm : Form
{
    private Button cancelButton;
    private IContainer components;
    private GroupBox ftpGroupBox;
    private Label label1;
    private Label label2;
    private Label label21;
    private Label label3;
    private TextBox pathTextBox;
    private Button playbackDir;
    private Button saveButton;
    private NumericUpDown silenceDurationNumericUpDown;
    private Label silenceDurationPostLabel;
    private Label silenceDurationPreLabel;
    private NumericUpDown silenceIntervalNumericUpDown;
    private Label silenceIntervalPostLabel;
    private Label silenceIntervalPreLabel;
    private TextBox testPortTextBox;
    private Button testPortTextBoxButton;
    private RadioButton useHTTPRadioButton;
    private RadioButton useWMPortRadioButton;
    private Label wmPlayerLabel;
    private Button wmPlayerPortButton;
    private FolderBrowserDialog pathCloneDialog;
    private MainForm _mainForm;

    internal SettingsForm(AppSettings settings, MainForm mainForm)
    {
        // The controls must exist before they are filled, so InitializeComponent runs first.
        InitializeComponent();
        pathTextBox.Text = settings.storageFolder;
        // NumericUpDown.Value throws if a saved value lies outside 0..10000 here (0..1000 for
        // retries below), so an out-of-range setting throws from the constructor.
        silenceDurationNumericUpDown.Value = (decimal)settings.interval;
        silenceIntervalNumericUpDown.Value = settings.retries;
        testPortTextBox.Text = settings.port.ToString();
        // The radio buttons are set as a complementary pair, so exactly one starts checked,
        // depending on isEnabled.
        useHTTPRadioButton.Checked = settings.isEnabled;
        useWMPortRadioButton.Checked = !settings.isEnabled;
        _mainForm = mainForm;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        pathTextBox = new TextBox();
        label3 = new Label();
        pathCloneDialog = new FolderBrowserDialog();
        silenceDurationNumericUpDown = new NumericUpDown();
        silenceDurationPreLabel = new Label();
        silenceDurationPostLabel = new Label();
        silenceIntervalPreLabel = new Label();
        silenceIntervalPostLabel = new Label();
        silenceIntervalNumericUpDown = new NumericUpDown();
        playbackDir = new Button();
        saveButton = new Button();
        cancelButton = new Button();
        ftpGroupBox = new GroupBox();
        useWMPortRadioButton = new RadioButton();
        wmPlayerLabel = new Label();
        useHTTPRadioButton = new RadioButton();
        label21 = new Label();
        label2 = new Label();
        wmPlayerPortButton = new Button();
        testPortTextBoxButton = new Button();
        testPortTextBox = new TextBox();
        label1 = new Label();
        ((System.ComponentModel.ISupportInitialize)silenceDurationNumericUpDown).BeginInit();
        ((System.ComponentModel.ISupportInitialize)silenceIntervalNumericUpDown).BeginInit();
        ftpGroupBox.SuspendLayout();
        SuspendLayout();
        // 
        // pathTextBox
        // 
        pathTextBox.Location = new System.Drawing.Point(187, 26);
        pathTextBox.Name = "pathTextBox";
        pathTextBox.Size = new System.Drawing.Size(315, 20);
        pathTextBox.TabIndex = 2;
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new System.Drawing.Point(48, 29);
        label3.Name = "label3";
        label3.Size = new System.Drawing.Size(120, 13);
        label3.TabIndex = 0;
        label3.Text = "Project Working Folder";
        // 
        // silenceDurationNumericUpDown
        // 
        silenceDurationNumericUpDown.Location = new System.Drawing.Point(117, 30);
        silenceDurationNumericUpDown.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
        silenceDurationNumericUpDown.Name = "silenceDurationNumericUpDown";
        silenceDurationNumericUpDown.Size = new System.Drawing.Size(82, 20);
        silenceDurationNumericUpDown.TabIndex = 4;
        silenceDurationNumericUpDown.Value = new decimal(new int[] { 60, 0, 0, 0 });
        // 
        // silenceDurationPreLabel
        // 
        silenceDurationPreLabel.AutoSize = true;
        silenceDurationPreLabel.Location = new System.Drawing.Point(32, 37);
        silenceDurationPreLabel.Name = "silenceDurationPreLabel";
        silenceDurationPreLabel.Size = new System.Drawing.Size(79, 13);
        silenceDurationPreLabel.TabIndex = 0;
        silenceDurationPreLabel.Text = "Total duration";
        // 
        // silenceDurationPostLabel
        // 
        silenceDurationPostLabel.AutoSize = true;
        silenceDurationPostLabel.Location = new System.Drawing.Point(239, 37);
        silenceDurationPostLabel.Name = "silenceDurationPostLabel";
        silenceDurationPostLabel.Size = new System.Drawing.Size(91, 13);
        silenceDurationPostLabel.TabIndex = 0;
        silenceDurationPostLabel.Text = "tenths of a second ";
        // 
        // silenceIntervalPreLabel
        // 
        silenceIntervalPreLabel.AutoSize = true;
        silenceIntervalPreLabel.Location = new System.Drawing.Point(202, 37);
        silenceIntervalPreLabel.Name = "silenceIntervalPreLabel";
        silenceIntervalPreLabel.Size = new System.Drawing.Size(21, 13);
        silenceIntervalPreLabel.TabIndex = 5;
        silenceIntervalPreLabel.Text = "for ";
        // 
        // silenceIntervalPostLabel
        // 
        silenceIntervalPostLabel.AutoSize = true;
        silenceIntervalPostLabel.Location = new System.Drawing.Point(418, 37);
        silenceIntervalPostLabel.Name = "silenceIntervalPostLabel";
        silenceIntervalPostLabel.Size = new System.Drawing.Size(21, 13);
        silenceIntervalPostLabel.TabIndex = 5;
        silenceIntervalPostLabel.Text = "out ";
        // 
        // silenceIntervalNumericUpDown
        // 
        silenceIntervalNumericUpDown.Location = new System.Drawing.Point(336, 30);
        silenceIntervalNumericUpDown.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
        silenceIntervalNumericUpDown.Name = "silenceIntervalNumericUpDown";
        silenceIntervalNumericUpDown.Size = new System.Drawing.Size(82, 20);
        silenceIntervalNumericUpDown.TabIndex = 4;
        silenceIntervalNumericUpDown.Value = new decimal(new int[] { 20, 0, 0, 0 });
        // 
        // playbackDir
        // 
        playbackDir.Location = new System.Drawing.Point(508, 26);
        playbackDir.Name = "playbackDir";
        playbackDir.Size = new System.Drawing.Size(59, 23);
        playbackDir.TabIndex = 3;
        playbackDir.Text = "Browse";
        playbackDir.UseVisualStyleBackColor = true;
        playbackDir.Click += TestBrowse_Click;

        // 
        // saveButton
        // 
        saveButton.Location = new System.Drawing.Point(204, 239);
        saveButton.Name = "saveButton";
        saveButton.Size = new System.Drawing.Size(59, 27);
        saveButton.TabIndex = 3;
        saveButton.Text = "OK";
        saveButton.UseVisualStyleBackColor = true;
        saveButton.Click += OK_Click;
        // 
        // cancelButton
        // 
        cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        cancelButton.Location = new System.Drawing.Point(366, 239);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new System.Drawing.Size(59, 27);
        cancelButton.TabIndex = 3;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += Cancel_Click;
        // 
        // ftpGroupBox
        // 
        ftpGroupBox.Controls.Add(wmPlayerLabel);
        ftpGroupBox.Controls.Add(label21);
        ftpGroupBox.Controls.Add(label2);
        ftpGroupBox.Controls.Add(label1);
        ftpGroupBox.Controls.Add(useWMPortRadioButton);
        ftpGroupBox.Controls.Add(useHTTPRadioButton);
        ftpGroupBox.Controls.Add(wmPlayerPortButton);
        ftpGroupBox.Controls.Add(testPortTextBoxButton);
        ftpGroupBox.Controls.Add(silenceDurationPreLabel);
        ftpGroupBox.Controls.Add(silenceIntervalPreLabel);
        ftpGroupBox.Controls.Add(silenceIntervalPostLabel);
        ftpGroupBox.Controls.Add(silenceDurationPostLabel);
        ftpGroupBox.Controls.Add(silenceIntervalNumericUpDown);
        ftpGroupBox.Controls.Add(testPortTextBox);
        ftpGroupBox.Controls.Add(silenceDurationNumericUpDown);
        ftpGroupBox.Location = new System.Drawing.Point(51, 57);
        ftpGroupBox.Name = "ftpGroupBox";
        ftpGroupBox.Size = new System.Drawing.Size(516, 176);
        ftpGroupBox.TabIndex = 7;
        ftpGroupBox.TabStop = false;
        ftpGroupBox.Text = "Preview options";
        ftpGroupBox.Visible = false;
        // 
        // useWMPortRadioButton
        // 
        useWMPortRadioButton.AutoSize = true;
        useWMPortRadioButton.Location = new System.Drawing.Point(48, 129);
        useWMPortRadioButton.Name = "useWMPortRadioButton";
        useWMPortRadioButton.Size = new System.Drawing.Size(235, 17);
        useWMPortRadioButton.TabIndex = 7;
        useWMPortRadioButton.TabStop = true;
        useWMPortRadioButton.Text = "Use Windows Media Player to preview movies.";
        useWMPortRadioButton.UseVisualStyleBackColor = true;
        // 
        // wmPlayerLabel
        // 
        wmPlayerLabel.AutoSize = true;
        wmPlayerLabel.Location = new System.Drawing.Point(45, 150);
        wmPlayerLabel.Name = "wmPlayerLabel";
        wmPlayerLabel.Size = new System.Drawing.Size(76, 13);
        wmPlayerLabel.TabIndex = 9;
        wmPlayerLabel.Text = "Player Address";
        wmPlayerLabel.Visible = false;
        // 
        // useHTTPRadioButton
        // 
        useHTTPRadioButton.AutoSize = true;
        useHTTPRadioButton.Location = new System.Drawing.Point(48, 106);
        useHTTPRadioButton.Name = "useHTTPRadioButton";
        useHTTPRadioButton.Size = new System.Drawing.Size(73, 17);
        useHTTPRadioButton.TabIndex = 7;
        useHTTPRadioButton.TabStop = true;
        useHTTPRadioButton.Text = "Use Browser";
        useHTTPRadioButton.UseVisualStyleBackColor = true;
        // 
        // label21
        // 
        label21.AutoSize = true;
        label21.Location = new System.Drawing.Point(41, 85);
        label21.Name = "label21";
        label21.Size = new System.Drawing.Size(91, 13);
        label21.TabIndex = 8;
        label21.Text = "Port to view on";
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new System.Drawing.Point(162, 61);
        label2.Name = "label2";
        label2.Size = new System.Drawing.Size(55, 13);
        label2.TabIndex = 8;
        label2.Text = "with IP 127";
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(41, 61);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(115, 13);
        label1.TabIndex = 8;
        label1.Text = "Serving http, with Port";
        // 
        // wmPlayerPortButton
        // 
        wmPlayerPortButton.Location = new System.Drawing.Point(316, 104);
        wmPlayerPortButton.Name = "wmPlayerPortButton";
        wmPlayerPortButton.Size = new System.Drawing.Size(107, 22);
        wmPlayerPortButton.TabIndex = 6;
        wmPlayerPortButton.Text = "Load";
        wmPlayerPortButton.UseVisualStyleBackColor = true;
        wmPlayerPortButton.Click += WmPlayerLoad_Click;
        // 
        // testPortTextBoxButton
        // 
        testPortTextBoxButton.Location = new System.Drawing.Point(136, 104);
        testPortTextBoxButton.Name = "testPortTextBoxButton";
        testPortTextBoxButton.Size = new System.Drawing.Size(103, 22);
        testPortTextBoxButton.TabIndex = 6;
        testPortTextBoxButton.Text = "set random port";
        testPortTextBoxButton.UseVisualStyleBackColor = true;
        testPortTextBoxButton.Click += TestPort_Click;
        // 
        // testPortTextBox
        // 
        testPortTextBox.Location = new System.Drawing.Point(245, 106);
        testPortTextBox.Name = "testPortTextBox";
        testPortTextBox.Size = new System.Drawing.Size(65, 20);
        testPortTextBox.TabIndex = 2;
        // 
        // SettingsForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(655, 280);
        Controls.Add(ftpGroupBox);
        Controls.Add(playbackDir);
        Controls.Add(pathTextBox);
        Controls.Add(label3);
        Controls.Add(saveButton);
        Controls.Add(cancelButton);
        Name = "SettingsForm";
        Text = "Video Encoding Settings";
        ((System.ComponentModel.ISupportInitialize)silenceDurationNumericUpDown).EndInit();
        ((System.ComponentModel.ISupportInitialize)silenceIntervalNumericUpDown).EndInit();
        ftpGroupBox.ResumeLayout(false);
        ftpGroupBox.PerformLayout();
        ResumeLayout(false);
        PerformLayout();

    }

    private void OK_Click(object sender, EventArgs e)
    {
        // Inputs are parsed into locals first, and any failure returns before AppState.settings is
        // touched, so a bad value leaves every setting unchanged.
        uint silenceInterval = 0u;
        uint silenceDuration = 0u;
        uint testPort = 6881u;
        try
        {
            silenceInterval = uint.Parse(silenceIntervalNumericUpDown.Text.Trim());
            silenceDuration = uint.Parse(silenceDurationNumericUpDown.Text.Trim());
            // A negative or non-numeric entry such as "-5" makes uint.Parse throw and lands in the
            // catch. "70000" parses but fails the range check, while 65535 is accepted.
            testPort = uint.Parse(testPortTextBox.Text);
            if (testPort > 65535u)
            {
                MessageBox.Show("Test video port must be less than 65535");
                return;
            }
        }
        catch (Exception)
        {
            MessageBox.Show("Value not recognized, please enter a number.");
            return;
        }
        AppState.settings.storageFolder = pathTextBox.Text;
        AppState.settings.retries = silenceInterval;
        AppState.settings.interval = silenceDuration;
        AppState.settings.isEnabled = useHTTPRadioButton.Checked;
        AppState.settings.port = testPort;
        // Setting DialogResult lets a modal caller see OK, and Save persists the updated settings
        // before the form closes.
        DialogResult = System.Windows.Forms.DialogResult.OK;
        AppState.settings.Save();
        Close();
    }

    private void Cancel_Click(object sender, EventArgs e)
    {
        // Edits in the fields are dropped, but a folder move done through Browse has already
        // changed AppState.settings.storageFolder in memory.
        DialogResult = System.Windows.Forms.DialogResult.Cancel;
        Close();
    }

    private void TestPort_Click(object sender, EventArgs e)
    {
        // Only fills the text box; the port is stored when OK parses it.
        int num = FileCopier.FindFreePort();
        testPortTextBox.Text = num.ToString();
    }

    private void TestBrowse_Click(object sender, EventArgs e)
    {
        // Because && short-circuits, the folder dialog opens only after the user answers Yes.
        if (MessageBox.Show("Shall we clone this project and its collection for a specified IDCode?" + AppState.settings.storageFolder + " ? \n"+
            "Original project and contents will be deleted", "Question", MessageBoxButtons.YesNo) == DialogResult.Yes &&
            pathCloneDialog.ShowDialog() == DialogResult.OK)
        {
            // The paths are compared case-insensitively, and only an exact match is blocked.
            if (AppState.settings.storageFolder.ToLower().Equals(pathCloneDialog.SelectedPath.ToLower()))
            {
                MessageBox.Show("cannot operate in the same directory, it will erase your original data.");
                return;
            }
            // Directory.Move relocates the whole folder, under its own name, into the chosen one (which
            // the dialog only picks when it exists), so the old location no longer exists
            // afterwards; storageFolder and the path box, which OK saves, are updated only after the
            // move returns, and a failed move leaves them pointing at the old path.
            string target = System.IO.Path.Combine(pathCloneDialog.SelectedPath, System.IO.Path.GetFileName(AppState.settings.storageFolder));
            System.IO.Directory.Move(AppState.settings.storageFolder, target);
            AppState.settings.storageFolder = target;
            pathTextBox.Text = target;
        }
    }

    private void WmPlayerLoad_Click(object sender, EventArgs e)
    {
    }
}
