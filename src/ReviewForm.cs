/*
 * Shows a read-only grid with one row per RangeEntry, built from the object its GetSource returns.
 * Each row holds the prompt, the score, the selected and correct answers as letters, and the
 * multiplier. Three labels below the grid show the number of entries, how many of them have
 * correct answers, and the sum of those entries' multipliers. Controls and layout come from
 * resources in InitializeComponent, which must run before any row is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

internal sealed class ReviewForm : Form
{
    private List<RangeEntry> Users;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.DataGridView dgvUser;
    private System.Windows.Forms.Button btnSchließen;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Label lblBesitzer;
    private System.Windows.Forms.Label lblGesamt;
    private System.Windows.Forms.Label lblEntdeckt;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.DataGridViewTextBoxColumn colSteam;
    private System.Windows.Forms.DataGridViewTextBoxColumn colID;
    private System.Windows.Forms.DataGridViewTextBoxColumn colNickname;
    private System.Windows.Forms.DataGridViewTextBoxColumn colFarbe;
    private System.Windows.Forms.DataGridViewTextBoxColumn colWeg;
    private System.Windows.Forms.DataGridViewTextBoxColumn colEntdeckt;

    /// <summary>
    /// Cells are filled by index, following the order in which InitializeComponent adds the
    /// columns; the sixth column is never filled here.
    /// </summary>
    internal ReviewForm(List<RangeEntry> sUsers)
    {
        Users = sUsers;
        int correctCount = 0;
        InitializeComponent();
        int multiplierSum = 0;

        foreach (RangeEntry user in Users)
        {
            DataGridViewRow row = new DataGridViewRow();
            row.CreateCells(dgvUser);
            row.Cells[0].Value = user.GetSource().Prompt;
            row.Cells[1].Value = user.GetSource().Score;

            StringBuilder Falsche = new StringBuilder();

            if (user.GetSource().SelectedAnswers != null && user.GetSource().SelectedAnswers.Count > 0)
            {
                // Answer indexes become letters counted from 'A', so {0, 2} gives A and C, each
                // followed by the separator string.
                int[] selected = user.GetSource().SelectedAnswers.ToArray();
                for (var i = 0; i < selected.Length; i++)
                {
                    Falsche.Append((char)(65 + selected[i])).Append(StringResources.LookupString(1782702016));
                }
                // At least one letter was appended, so the builder is never empty when its last
                // character is dropped.
                Falsche.Remove(Falsche.Length - 1, 1);

                row.Cells[2].Value = (Falsche.ToString());
                // The multiplier cell is filled only for entries that have a selection.
                row.Cells[4].Value = (user.GetSource().Multiplier);
            }

            var Weg = new System.Text.StringBuilder(10);
            int[] correct = user.GetSource().CorrectAnswers == null ? new int[0] : user.GetSource().CorrectAnswers.ToArray();
            for (var i = 0; i < correct.Length; i++)
            {
                Weg.Append((char)(65 + correct[i])).Append(StringResources.LookupString(1782702016));
            }
            // Guarded because an entry may have no correct answers, which leaves the builder
            // empty.
            if (Weg.Length > 0)
                Weg.Remove(Weg.Length - 1, 1);

            row.Cells[3].Value = (Weg.ToString());

            dgvUser.Rows.Add(row);

            // Only entries answered correctly count toward the correct total and the multiplier
            // sum; the overall total counts every entry.
            if (user.GetSource().AnswersAreCorrect())
            {
                correctCount++;
                multiplierSum = multiplierSum + user.GetSource().Multiplier;
            }
        }
        // Total entries, entries with correct answers, and the multiplier sum of those correct
        // entries.
        lblGesamt.Text = Users.Count.ToString();
        lblEntdeckt.Text = correctCount.ToString();
        label5.Text = multiplierSum.ToString();
    }

    private void btnSchließen_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Disposes the designer component container, if one exists, before the base form cleanup.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the controls, then applies their text and layout from the form's resources under
    /// names looked up in StringResources. It adds the six columns in the order the constructor's
    /// cell indexes rely on. BeginInit and SuspendLayout pair with EndInit and ResumeLayout at the
    /// end, so layout runs once after everything is set.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager Ressources = new ComponentResourceManager(typeof(ReviewForm));

        dgvUser = new System.Windows.Forms.DataGridView();
        btnSchließen = new System.Windows.Forms.Button();
        groupBox1 = new System.Windows.Forms.GroupBox();
        label5 = new System.Windows.Forms.Label();
        lblEntdeckt = new System.Windows.Forms.Label();
        lblGesamt = new System.Windows.Forms.Label();
        label4 = new System.Windows.Forms.Label();
        lblBesitzer = new System.Windows.Forms.Label();
        label3 = new System.Windows.Forms.Label();
        colSteam = new System.Windows.Forms.DataGridViewTextBoxColumn();
        colID = new System.Windows.Forms.DataGridViewTextBoxColumn();
        colNickname = new System.Windows.Forms.DataGridViewTextBoxColumn();
        colFarbe = new System.Windows.Forms.DataGridViewTextBoxColumn();
        colWeg = new System.Windows.Forms.DataGridViewTextBoxColumn();
        colEntdeckt = new System.Windows.Forms.DataGridViewTextBoxColumn();
        ((System.ComponentModel.ISupportInitialize)(dgvUser)).BeginInit();
        groupBox1.SuspendLayout();
        SuspendLayout();

        dgvUser.AllowUserToAddRows = false;
        dgvUser.AllowUserToDeleteRows = false;
        dgvUser.AllowUserToOrderColumns = true;
        dgvUser.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        Ressources.ApplyResources((object)dgvUser, StringResources.LookupString(1782694944));
        dgvUser.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        colSteam,
        colID,
        colNickname,
        colFarbe,
        colWeg,
        colEntdeckt});
        dgvUser.Name = (StringResources.LookupString(1782694944));
        dgvUser.ReadOnly = true;

        Ressources.ApplyResources((object)btnSchließen, StringResources.LookupString(1782690126));
        btnSchließen.Name = (StringResources.LookupString(1782690126));
        btnSchließen.UseVisualStyleBackColor = true;
        btnSchließen.Click += new System.EventHandler(btnSchließen_Click);

        groupBox1.Controls.Add((System.Windows.Forms.Control)label5);
        groupBox1.Controls.Add((System.Windows.Forms.Control)lblEntdeckt);
        groupBox1.Controls.Add((System.Windows.Forms.Control)lblGesamt);
        groupBox1.Controls.Add((System.Windows.Forms.Control)label4);
        groupBox1.Controls.Add((System.Windows.Forms.Control)lblBesitzer);
        groupBox1.Controls.Add((System.Windows.Forms.Control)label3);
        Ressources.ApplyResources((object)groupBox1, StringResources.LookupString(1782673947));
        groupBox1.Name = (StringResources.LookupString(1782673947));
        groupBox1.TabStop = false;

        Ressources.ApplyResources((object)label5, StringResources.LookupString(1782673931));
        label5.Name = (StringResources.LookupString(1782673931));

        Ressources.ApplyResources((object)lblEntdeckt, StringResources.LookupString(1782674046));
        lblEntdeckt.Name = (StringResources.LookupString(1782674046));

        Ressources.ApplyResources((object)lblGesamt, StringResources.LookupString(1782674014));
        lblGesamt.Name = (StringResources.LookupString(1782674014));

        Ressources.ApplyResources((object)label4, StringResources.LookupString(1782673999));
        label4.Name = (StringResources.LookupString(1782673999));

        Ressources.ApplyResources((object)lblBesitzer, StringResources.LookupString(1782672831));
        lblBesitzer.Name = (StringResources.LookupString(1782672831));

        Ressources.ApplyResources((object)label3, StringResources.LookupString(1782672792));
        label3.Name = (StringResources.LookupString(1782672792));

        Ressources.ApplyResources((object)colSteam, StringResources.LookupString(1782672779));
        colSteam.Name = (StringResources.LookupString(1782672779));
        colSteam.ReadOnly = true;

        Ressources.ApplyResources((object)colID, StringResources.LookupString(1782672895));
        colID.Name = (StringResources.LookupString(1782672895));
        colID.ReadOnly = true;

        Ressources.ApplyResources((object)colNickname, StringResources.LookupString(1782672867));
        colNickname.Name = (StringResources.LookupString(1782672867));
        colNickname.ReadOnly = true;

        Ressources.ApplyResources((object)colFarbe, StringResources.LookupString(1782672855));
        colFarbe.Name = (StringResources.LookupString(1782672855));
        colFarbe.ReadOnly = true;

        Ressources.ApplyResources((object)colWeg, StringResources.LookupString(1782672839));
        colWeg.Name = (StringResources.LookupString(1782672839));
        colWeg.ReadOnly = true;

        Ressources.ApplyResources((object)colEntdeckt, StringResources.LookupString(1782672695));
        colEntdeckt.Name = (StringResources.LookupString(1782672695));
        colEntdeckt.ReadOnly = true;

        Ressources.ApplyResources((object)this, StringResources.LookupString(1782690873));
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

        Controls.Add((System.Windows.Forms.Control)groupBox1);
        Controls.Add((System.Windows.Forms.Control)btnSchließen);
        Controls.Add((System.Windows.Forms.Control)dgvUser);

        Name = (StringResources.LookupString(1782672679));
        ((System.ComponentModel.ISupportInitialize)(dgvUser)).EndInit();
        groupBox1.ResumeLayout(false);
        groupBox1.PerformLayout();
        ResumeLayout(false);
    }
}
