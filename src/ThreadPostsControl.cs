/*
 * A Windows Forms control that shows a forum thread: a title link, a body box, and a scrolling
 * panel of NodeLabel rows, one per post, with each row's Top set to 34 times its position.
 * LoadPosts fills the panel from PostService. SavePost submits new threads and replies and inserts
 * their rows, using ShiftPosts to move later rows down. DeletePostAndReplies removes a post's
 * descendants and closes the gap. Search steps through subject matches in position order. The
 * control starts disabled, and LoadPosts enables it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

internal sealed class ThreadPostsControl : UserControl
{
    /// <summary>
    /// The label currently highlighted in yellow; it is reset to white when another label is
    /// chosen.
    /// </summary>
    private Label selectedLabel = null;
    /// <summary>
    /// The last search match, highlighted in Bisque. FindNode resumes after its position.
    /// </summary>
    private NodeLabel foundNode = null;

    /// <summary>
    /// Text of the last non-empty search; it stays null until the first one.
    /// </summary>
    private string lastSearch = null;
    private System.ComponentModel.IContainer components = null;
    private RichTextBox bodyTextBox;
    private LinkLabel titleLink;
    private LinkLabel newThreadLink;
    private Panel postsPanel;
    private Button alignCenterButton;
    private Button fontColorButton;
    private Button alignLeftButton;
    private ComboBox fontSizeCombo;
    private Button insertUrlButton;
    private Label hintLabel;
    private LinkLabel searchLink;

    internal ThreadPostsControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Disposing a child removes it from Controls, so walking from the last index down keeps the
    /// remaining indices valid.
    /// </summary>
    private void ClearPosts()
    {
        if (postsPanel.Controls.Count > 0)
        {
            for (int i = postsPanel.Controls.Count - 1; i >= 0; i--)
            {
                postsPanel.Controls[i].Dispose();
            }
        }
    }
    /// <summary>
    /// The argument is a post id passed to FetchSubPosts. Old rows are cleared only when at least
    /// one post comes back, so an empty or failed fetch keeps them. New rows get depth 0 and
    /// position i.
    /// </summary>
    internal void LoadPosts(int begin)
    {
        titleLink.Text = Path.GetFileName(AppState.sourceOrigin);
        bodyTextBox.Text = AppState.selectedValue;
        PostData[] posts = FetchSubPosts(begin);
        if (posts.Length > 0)
        {
            ClearPosts();
            postsPanel.SuspendLayout();
            for (int i = 0; i < posts.Length; i++)
            {
                NodeLabel node = new NodeLabel(posts[i], 0, bodyTextBox, postsPanel);
                node.Top = i * 34;
                node.SetPosition(i);
                postsPanel.Controls.Add(node);
            }
            postsPanel.ResumeLayout();
        }
        if (!this.Enabled)
            this.Enabled = true;
    }

    /// <summary>
    /// Any exception is shown in a message box and an empty array is returned, so the caller sees
    /// the same result as for a post with no replies.
    /// </summary>
    internal static PostData[] FetchSubPosts(int postid)
    {
        List<PostData> forumTables = new List<PostData>(2);

        AudioText.PostService.PostService forumsvc = new AudioText.PostService.PostService();
        try
        {
            AudioText.PostService.PostValueObject[] post = forumsvc.GetSubPosts(postid);
            foreach (AudioText.PostService.PostValueObject dvo in post)
            {
                forumTables.Add(new PostData(dvo));
            }
            return forumTables.ToArray();
        }
        catch (Exception err)
        {
            System.Windows.Forms.MessageBox.Show("Invalid Server response: " + err.Message);
            return new PostData[0];
        }
    }

    private void OnNewThreadClicked(object dasender, LinkLabelLinkClickedEventArgs e)
    {
        SavePost(null);
    }

    /// <summary>
    /// The previous highlight and match are cleared first so the new search starts from the top.
    /// Empty input leaves lastSearch unchanged.
    /// </summary>
    internal void OpenSearch()
    {
        if (foundNode != null && foundNode.BackColor == Color.Bisque)
            foundNode.BackColor = Color.White;
        foundNode = null;

        string ax = TextInputDialog.ShowInputDialog("Search forum node id", "Enter value of \"forum\" attribute in the node you wish to search for.", string.Empty);
        if (ax.Length > 0)
        {
            lastSearch = ax;
            foundNode = FindNode(ax);
            if (foundNode == null)
                System.Windows.Forms.MessageBox.Show(ax + " not found!");
        }
    }

    internal void RepeatSearch()
    {
        // FindNode resumes after foundNode's position, so repeated calls step through the matches
        // in order. Before any search there is nothing to find.
        string keepsearching = lastSearch;
        foundNode = keepsearching == null ? null : FindNode(keepsearching);
        if (foundNode == null)
            System.Windows.Forms.MessageBox.Show(keepsearching + " not found!");
    }

    /// <summary>
    /// Among rows whose position is greater than foundNode's (or -1 when there is none) and whose
    /// Subject contains the text, the row with the smallest position is chosen. For example, with
    /// matches at 2, 5 and 7 and foundNode at 2, this returns 5, then 7, then null, after which a
    /// repeat starts again from the top.
    /// </summary>
    private NodeLabel FindNode(string searchfor)
    {
        NodeLabel node;
        NodeLabel next = null;
        foreach (Control control in postsPanel.Controls)
        {
            // The cast assumes every panel child is a NodeLabel.
            node = (NodeLabel)control;
            int prevTopPostTestPositionFound = -1;
            if (foundNode != null)
                prevTopPostTestPositionFound = foundNode.GetPosition();
            // Replies are added at the end of the panel's controls, so the match nearest in list
            // order is the one with the smallest position.
            if (node.GetPosition() > prevTopPostTestPositionFound && node.GetItem().Subject.IndexOf(searchfor) >= 0
                && (next == null || node.GetPosition() < next.GetPosition()))
                next = node;
        }
        if (next != null)
        {
            next.Select();
            // The previous row is reset only if it is still Bisque, so a color set elsewhere is
            // kept.
            if (foundNode != null && foundNode.BackColor == Color.Bisque)
                foundNode.BackColor = Color.White;
            next.BackColor = Color.Bisque;
        }
        return next;
    }

    internal void SelectLabel(Label option)
    {
        // Reselecting the same label changes nothing.
        if (selectedLabel == option)
            return;
        if (selectedLabel != null)
            selectedLabel.BackColor = Color.White;
        selectedLabel = option;
        selectedLabel.BackColor = Color.Yellow;
    }

    /// <summary>
    /// A null parent creates a top-level post under AppState.selectedIndex and appends its row at
    /// the end. Otherwise the reply goes directly below the parent at the next depth.
    /// </summary>
    internal void SavePost(NodeLabel parentNode)
    {
        CommentDialog newNodeForm = new CommentDialog();
        int parentForumId = AppState.selectedIndex;
        if (parentNode != null)
        {
            newNodeForm.SetSubject("Reply to : " + parentNode.GetItem().Subject);
            parentForumId = parentNode.GetItem().PostId;
        }
        if (newNodeForm.ShowDialog() == DialogResult.OK)
        {
            // The login check happens after the dialog closes, so declining the settings dialog
            // discards the text that was entered.
            if (!AppState.isLoggedIn && !ResourceInstaller.ShowSettingsDialog((MainForm)FindForm()))
            {
                System.Windows.Forms.MessageBox.Show("You are not authorised to post on the live " +
                "WelveRa maintained forums.");
                return;
            }
            AudioText.PostService.PostService writeSvc = new AudioText.PostService.PostService();
            try
            {
                writeSvc.CookieContainer = AppState.cookieJar;
                // The returned value is used as the new post's id.
                int verify = writeSvc.InsertPost(parentForumId, newNodeForm.GetBody(), newNodeForm.GetSubject());
                UsageLog.AppendRecord(ActivityKind.NewPost, verify, AppState.userAgent);
                if (parentNode == null)
                {
                    PostData temp = new PostData(verify, AppState.selectedIndex, newNodeForm.GetSubject(), newNodeForm.GetBody(), AppState.userAgent, DateTime.Now, 0, 0);
                    NodeLabel newNode = new NodeLabel(temp, 0, bodyTextBox, postsPanel);
                    newNode.SetPosition(postsPanel.Controls.Count);
                    newNode.Top = newNode.GetPosition() * 34;
                    postsPanel.Controls.Add(newNode);
                }
                else
                {
                    PostData temp = new PostData(verify, parentNode.GetItem().PostId, newNodeForm.GetSubject(), newNodeForm.GetBody(), AppState.userAgent, DateTime.Now, 0, 0);
                    NodeLabel newNode = new NodeLabel(temp, parentNode.GetDepth() + 1, bodyTextBox, postsPanel);
                    postsPanel.SuspendLayout();
                    // Shifting first frees the slot below the parent. For example, with the parent
                    // at 3, rows 4 and 5 move to 5 and 6, and the new row takes 4.
                    ShiftPosts(parentNode.GetPosition() + 1, 1, true);
                    newNode.SetPosition(parentNode.GetPosition() + 1);
                    newNode.Top = newNode.GetPosition() * 34;
                    parentNode.GetItem().AddReply(newNode.GetItem());
                    parentNode.BumpRevision();
                    postsPanel.Controls.Add(newNode);
                    postsPanel.ResumeLayout();
                }
            }
            catch (Exception err)
            {
                // A service failure here means no row is added.
                System.Windows.Forms.MessageBox.Show("Error submitting new post" + err.Message);
            }
        }
    }

    /// <summary>
    /// Collects the post and its descendants breadth-first, adding rows whose ParentId equals the
    /// id at the head of the queue. Only the descendants are disposed; the row passed in stays. The
    /// descendants are assumed to sit right after it, so a post at 2 with 3 descendants loses rows
    /// 3 to 5, and rows from 6 move up by 3.
    /// </summary>
    internal void DeletePostAndReplies(NodeLabel theContainer)
    {
        //Step 1: build array of nodes to be deleted
        List<int> toDeleteIds = new List<int>(5);
        List<int> deletedIds = new List<int>(5);
        toDeleteIds.Add(theContainer.GetItem().PostId);

        while (toDeleteIds.Count > 0)
        {
            //go through all the controls
            foreach (Control c in postsPanel.Controls)
            {
                NodeLabel node = (NodeLabel)c;
                if (node.GetItem().ParentId == toDeleteIds[0])
                {
                    toDeleteIds.Add(node.GetItem().PostId);
                }
            }
            deletedIds.Add(toDeleteIds[0]);
            toDeleteIds.RemoveAt(0);
        }

        if (deletedIds.Count > 1)
        {
            deletedIds.RemoveAt(0);
            int endingYpos = theContainer.GetPosition() + 1;
            int beginningYpos = theContainer.GetPosition() + deletedIds.Count;
            for (int i = 0; i < postsPanel.Controls.Count; i++)
            {
                NodeLabel child = (NodeLabel)postsPanel.Controls[i];
                if (child.GetPosition() >= endingYpos && child.GetPosition() <= beginningYpos)
                {
                    child.Dispose();
                    // Dispose removes the row from Controls, so the next row slides into index i
                    // and must be checked again.
                    i--;
                }
            }

            ShiftPosts(beginningYpos + 1, deletedIds.Count, false);
        }
    }

    /// <summary>
    /// Rows at or past beginY move down when positive is true and up otherwise, and their Top is
    /// recomputed. A negative result throws ArgumentOutOfRangeException, possibly after earlier
    /// rows have already moved.
    /// </summary>
    internal void ShiftPosts(int beginY, int offset, bool positive)
    {
        for (int i = 0; i < postsPanel.Controls.Count; i++)
        {
            NodeLabel child = (NodeLabel)postsPanel.Controls[i];
            if (child.GetPosition() >= beginY)
            {
                if (positive)
                    child.SetPosition(child.GetPosition() + offset);
                else
                {
                    child.SetPosition(child.GetPosition() - offset);
                    if (child.GetPosition() < 0)
                        throw new ArgumentOutOfRangeException("Post position " + child.GetPosition() + " out of range from " + offset);
                }
                child.Top = child.GetPosition() * 34;
            }
        }
    }

    private void OnTitleClicked(object dasender, LinkLabelLinkClickedEventArgs e)
    {
        // if there was already an active node, then switch to the default node
        if (selectedLabel != null)
            selectedLabel.BackColor = Color.White;
        // The title becomes the selected label, and the body shows the thread's own text.
        titleLink.BackColor = Color.Yellow;
        selectedLabel = titleLink;
        bodyTextBox.Text = AppState.selectedValue;
    }

    internal void ClearView()
    {
        titleLink.Text = string.Empty;
        bodyTextBox.Text = string.Empty;
        ClearPosts();
    }

    /*
     * Search button pressed
     */
    private void OnSearchClicked(object dasender, LinkLabelLinkClickedEventArgs e)
    {
        // Reloads the posts under AppState.selectedIndex instead of calling OpenSearch.
        LoadPosts(AppState.selectedIndex);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The formatting buttons and the font-size combo are created hidden, and the control starts
    /// disabled until LoadPosts runs.
    /// </summary>
    private void InitializeComponent()
    {
        this.bodyTextBox = new RichTextBox();
        this.titleLink = new LinkLabel();
        this.newThreadLink = new LinkLabel();
        this.postsPanel = new Panel();
        this.alignCenterButton = new Button();
        this.fontColorButton = new Button();
        this.alignLeftButton = new Button();
        this.fontSizeCombo = new ComboBox();
        this.insertUrlButton = new Button();
        this.hintLabel = new Label();
        this.searchLink = new LinkLabel();
        this.SuspendLayout();
        // 
        // bodyTextBox
        // 
        this.bodyTextBox.Font = new System.Drawing.Font("Tahoma", 9.75F);
        this.bodyTextBox.Location = new System.Drawing.Point(531, 9);
        this.bodyTextBox.Name = "bodyTextBox";
        this.bodyTextBox.Size = new System.Drawing.Size(406, 482);
        this.bodyTextBox.TabIndex = 1;
        this.bodyTextBox.Text = string.Empty;
        // 
        // titleLink
        // 
        this.titleLink.BackColor = System.Drawing.Color.White;
        this.titleLink.Font = new System.Drawing.Font("Tahoma", 9F);
        this.titleLink.Location = new System.Drawing.Point(13, 9);
        this.titleLink.Name = "titleLink";
        this.titleLink.Size = new System.Drawing.Size(424, 36);
        this.titleLink.TabIndex = 26;
        this.titleLink.TabStop = true;
        this.titleLink.Text = "Loading...";
        this.titleLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnTitleClicked);
        // 
        // newThreadLink
        // 
        this.newThreadLink.AutoSize = true;
        this.newThreadLink.Font = new System.Drawing.Font("Tahoma", 9F);
        this.newThreadLink.Location = new System.Drawing.Point(448, 7);
        this.newThreadLink.Name = "newThreadLink";
        this.newThreadLink.Size = new System.Drawing.Size(80, 15);
        this.newThreadLink.TabIndex = 27;
        this.newThreadLink.TabStop = true;
        this.newThreadLink.Text = "New Thread";
        this.newThreadLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnNewThreadClicked);
        // 
        // postsPanel
        // 
        this.postsPanel.AutoScroll = true;
        this.postsPanel.BackColor = System.Drawing.Color.White;
        this.postsPanel.Location = new System.Drawing.Point(10, 54);
        this.postsPanel.Name = "postsPanel";
        this.postsPanel.Size = new System.Drawing.Size(502, 411);
        this.postsPanel.TabIndex = 28;
        // 
        // alignCenterButton
        // 
        this.alignCenterButton.BackColor = System.Drawing.Color.White;
        this.alignCenterButton.Image = Images.GetBitmap04();
        this.alignCenterButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.alignCenterButton.Location = new System.Drawing.Point(460, 475);
        this.alignCenterButton.Name = "alignCenterButton";
        this.alignCenterButton.Size = new System.Drawing.Size(26, 26);
        this.alignCenterButton.TabIndex = 30;
        this.alignCenterButton.UseVisualStyleBackColor = true;
        this.alignCenterButton.Visible = false;
        // 
        // fontColorButton
        // 
        this.fontColorButton.BackColor = System.Drawing.Color.White;
        this.fontColorButton.Image = Images.GetBitmap09();
        this.fontColorButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.fontColorButton.Location = new System.Drawing.Point(388, 476);
        this.fontColorButton.Name = "fontColorButton";
        this.fontColorButton.Size = new System.Drawing.Size(26, 26);
        this.fontColorButton.TabIndex = 31;
        this.fontColorButton.UseVisualStyleBackColor = true;
        this.fontColorButton.Visible = false;
        // 
        // alignLeftButton
        // 
        this.alignLeftButton.BackColor = System.Drawing.Color.White;
        this.alignLeftButton.Image = Images.GetBitmap05();
        this.alignLeftButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.alignLeftButton.Location = new System.Drawing.Point(485, 475);
        this.alignLeftButton.Name = "alignLeftButton";
        this.alignLeftButton.Size = new System.Drawing.Size(26, 26);
        this.alignLeftButton.TabIndex = 32;
        this.alignLeftButton.UseVisualStyleBackColor = true;
        this.alignLeftButton.Visible = false;
        // 
        // fontSizeCombo
        // 
        this.fontSizeCombo.FormattingEnabled = true;
        this.fontSizeCombo.Location = new System.Drawing.Point(419, 478);
        this.fontSizeCombo.Name = "fontSizeCombo";
        this.fontSizeCombo.Size = new System.Drawing.Size(39, 21);
        this.fontSizeCombo.TabIndex = 34;
        this.fontSizeCombo.Visible = false;
        // 
        // insertUrlButton
        // 
        this.insertUrlButton.BackColor = System.Drawing.Color.White;
        this.insertUrlButton.Image = Images.GetBitmap08();
        this.insertUrlButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.insertUrlButton.Location = new System.Drawing.Point(363, 476);
        this.insertUrlButton.Name = "insertUrlButton";
        this.insertUrlButton.Size = new System.Drawing.Size(26, 26);
        this.insertUrlButton.TabIndex = 33;
        this.insertUrlButton.UseVisualStyleBackColor = true;
        this.insertUrlButton.Visible = false;
        // 
        // hintLabel
        // 
        this.hintLabel.Location = new System.Drawing.Point(13, 469);
        this.hintLabel.Name = "hintLabel";
        this.hintLabel.Size = new System.Drawing.Size(277, 31);
        this.hintLabel.TabIndex = 35;
        this.hintLabel.Text = "Submit a new post via the \"new thread\" button";
        // 
        // searchLink
        // 
        this.searchLink.AutoSize = true;
        this.searchLink.Font = new System.Drawing.Font("Tahoma", 9F);
        this.searchLink.Location = new System.Drawing.Point(476, 30);
        this.searchLink.Name = "searchLink";
        this.searchLink.Size = new System.Drawing.Size(50, 15);
        this.searchLink.TabIndex = 27;
        this.searchLink.TabStop = true;
        this.searchLink.Text = "Search";
        this.searchLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnSearchClicked);
        // 
        // ThreadPostsControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.hintLabel);
        this.Controls.Add(this.alignCenterButton);
        this.Controls.Add(this.fontColorButton);
        this.Controls.Add(this.alignLeftButton);
        this.Controls.Add(this.fontSizeCombo);
        this.Controls.Add(this.insertUrlButton);
        this.Controls.Add(this.postsPanel);
        this.Controls.Add(this.searchLink);
        this.Controls.Add(this.newThreadLink);
        this.Controls.Add(this.titleLink);
        this.Controls.Add(this.bodyTextBox);
        this.Enabled = false;
        this.Name = "WebboardControl";
        this.Size = new System.Drawing.Size(950, 504);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
