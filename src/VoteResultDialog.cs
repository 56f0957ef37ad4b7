using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The votes on one version of a file: how many, their average, and the count for each score.
/// </summary>
internal sealed class VoteResultDialog : Form
{
    internal VoteResultDialog(AudioText.FileVersionService.VoteResult result, int version, int fileId)
    {
        Text = fileId + " / " + version;
        ClientSize = new Size(260, 200);
        StartPosition = FormStartPosition.CenterParent;
        ListBox list = new ListBox();
        list.Dock = DockStyle.Fill;
        list.Items.Add("Votes: " + result.NumberOfVotes);
        list.Items.Add("Average: " + result.AverageScore.ToString("0.00"));
        for (int i = 0; result.ScoreCounts != null && i < result.ScoreCounts.Length; i++)
            list.Items.Add((i + 1) + ": " + result.ScoreCounts[i]);
        Controls.Add(list);
    }

    /// <summary>
    /// For the version of a row of the compare tab's vote grid.
    /// </summary>
    internal VoteResultDialog(AudioText.FileVersionService.VoteResult result, DataGridViewRow row, int fileId)
        : this(result, (int)row.Cells[0].Value, fileId)
    {
    }
}
