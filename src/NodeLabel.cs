/*
 * Shows one post of a discussion thread as a fixed-size row label, indented by nesting level,
 * inside a panel shared with its sibling labels. Clicking shows the post body in the shared text
 * box and turns the label red. Double-clicking or the expand menu item inserts one child label per
 * reply in the rows below, fetching the replies on first use. Editing goes through an asynchronous
 * web service call whose completion handler writes the edited text back into the post. Every
 * action ends by asking the main form's training panel to select this label, so the label must sit
 * inside a MainForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

internal sealed class NodeLabel : Label
{
  private PostData post;
  private int depth;
  /// <summary>
  /// Row index within the panel; OnExpandClick places a label at Top = position * 34, and
  /// SetPosition rejects negatives.
  /// </summary>
  private int position;
  private Panel panel;
  private ContextMenuStrip contextMenu;
  private IContainer components;
  private ToolStripMenuItem expandMenuItem;
  private ToolStripMenuItem saveMenuItem;
  private ToolStripMenuItem editMenuItem;
  private RichTextBox contentBox;

  internal NodeLabel(PostData post, int depth, RichTextBox contentBox, Panel panel)
  {
    InitializeComponent();
    this.panel = panel;
    this.contentBox = contentBox;
    BackColor = Color.White;
    ForeColor = Color.Blue;
    this.post = post;
    this.depth = depth;
    UpdateText();
    ContextMenuStrip = contextMenu;
    // Edit stays enabled only when a user name is known and equals the post's author; OnEditClick
    // checks the same rule again.
    if (AppState.userAgent == null || !AppState.userAgent.Equals(this.post.Author))
    {
      editMenuItem.Enabled = false;
    }
    // Rows are 32 pixels high and placed 34 pixels apart by OnExpandClick.
    Height = 32;
    Width = 500;
    Font = new Font(StringResources.LookupString(1782690845), 9f);
    AutoSize = false;
    Click += new EventHandler(OnLabelClick);
    DoubleClick += new EventHandler(OnLabelDoubleClick);
    saveMenuItem.Click += new EventHandler(OnSaveClick);
    editMenuItem.Click += new EventHandler(OnEditClick);
    expandMenuItem.Click += new EventHandler(OnExpandClick);
  }

  internal int GetPosition()
  {
    return position;
  }

  internal void SetPosition(int value)
  {
    if (value < 0)
    {
      throw new ArgumentException(StringResources.LookupString(1782617577));
    }
    position = value;
  }

  internal int GetDepth()
  {
    return depth;
  }

  private void OnLabelDoubleClick(object sender, EventArgs e)
  {
    OnExpandClick(null, null);
  }

  internal PostData GetItem()
  {
    return post;
  }

  /// <summary>
  /// Increments the reply count held on the post itself and redraws, so the shown count follows it.
  /// </summary>
  internal void BumpRevision()
  {
    post.ReplyCount++;
    UpdateText();
  }

  private void UpdateText()
  {
    // The capacity is only a size hint; the text holds indent, subject, reply count, body length,
    // author and post time, not the body.
    StringBuilder sb = new StringBuilder(post.Body.Length * 2);
    // Two spaces per level: depth 2 gives four leading spaces.
    sb.Append(new string(' ', 2 * depth));
    sb.Append(post.Subject).Append(StringResources.LookupString(1782630958)).Append(post.ReplyCount);
    sb.Append(StringResources.LookupString(1782630939)).Append(post.Body.Length).Append(StringResources.LookupString(1782630934)).Append(post.Author);
    sb.Append(StringResources.LookupString(1782702025)).Append((object)post.PostTime);
    Text = sb.ToString();
  }

  private void OnEditClick(object sender, EventArgs e)
  {
    if (!AppState.userAgent.Equals(post.Author))
    {
      return;
    }
    CommentDialog dialog = new CommentDialog();
    dialog.SetSubject(GetItem().Subject);
    dialog.SetBody(GetItem().Body);
    if (dialog.ShowDialog() == DialogResult.OK)
    {
      // Without a login the settings dialog is shown; if that fails, the edit is dropped with a
      // message.
      if (!AppState.isLoggedIn && !ResourceInstaller.ShowSettingsDialog((MainForm)FindForm()))
      {
        MessageBox.Show(StringResources.LookupString(1782638301));
        return;
      }
      AudioText.PostService.PostService service = new AudioText.PostService.PostService();
      service.CookieContainer = AppState.cookieJar;
      service.UpdatePostCompleted += new AudioText.PostService.UpdatePostCompletedEventHandler(OnUpdatePostCompleted);
      // The dialog travels as user state so OnUpdatePostCompleted can read the edited subject and
      // body; the post is changed only after the call succeeds.
      service.UpdatePostAsync((long)GetItem().Id, dialog.GetSubject(), dialog.GetBody(), dialog);
      return;
    }
    // Reached only when the dialog was not confirmed; the confirmed path reselects in the
    // completion handler.
    ShowSelected();
  }

  private void OnUpdatePostCompleted(object sender, AsyncCompletedEventArgs e)
  {
    if (e.Cancelled)
    {
      MessageBox.Show(StringResources.LookupString(1782631011));
    }
    else if (e.Error != null)
    {
      MessageBox.Show(StringResources.LookupString(1782629821) + e.Error.Message);
    }
    else
    {
      CommentDialog dialog = (CommentDialog)e.UserState;
      post.Subject = dialog.GetSubject();
      post.Body = dialog.GetBody();
      // The post time becomes the local time the edit completed.
      post.PostTime = DateTime.Now;
      UpdateText();
    }
    ShowSelected();
  }

  private void OnLabelClick(object sender, EventArgs e)
  {
    ShowSelected();
    contentBox.Text = ((NodeLabel)sender).GetItem().Body;
    // Red marks a clicked label; nothing here turns it back.
    ForeColor = Color.Red;
  }

  private void ShowSelected()
  {
    MainForm form = (MainForm)FindForm();
    form.GetTrainingPanel().SelectLabel((Label)this);
    contentBox.Text = post.Body;
  }

  private void OnExpandClick(object sender, EventArgs e)
  {
    // A zero reply count skips both the fetch and the reselect.
    if (post.ReplyCount == 0)
    {
      return;
    }
    // Replies come from the server only when none are loaded, so later expansions reuse the stored
    // list.
    if (GetItem().Replies == null || GetItem().Replies.Count == 0)
    {
      PostData[] replies = ThreadPostsControl.FetchSubPosts(GetItem().Id);
      if (replies == null || replies.Length == 0)
      {
        return;
      }
      if (post.Replies == null)
      {
        post.Replies = new List<PostData>();
      }
      foreach (PostData reply in replies)
      {
        post.AddReply(reply);
      }
    }
    if (post.Replies.Count > 0)
    {
      // Suspending layout lets the removals, shifts and additions lay out once at ResumeLayout.
      panel.SuspendLayout();
      MainForm form = (MainForm)FindForm();
      // The training panel removes this post's current rows and moves later rows down by the reply
      // count, making room for the children.
      form.GetTrainingPanel().DeletePostAndReplies(this);
      form.GetTrainingPanel().ShiftPosts(position + 1, post.Replies.Count, true);
      for (int i = 0; i < post.Replies.Count; i++)
      {
        NodeLabel child = new NodeLabel(post.Replies[i], depth + 1, contentBox, panel);
        // A label at position 3 with two replies places them at positions 4 and 5, with Top 136
        // and 170.
        child.SetPosition(GetPosition() + i + 1);
        child.Top = child.GetPosition() * 34;
        panel.Controls.Add(child);
      }
      panel.ResumeLayout();
    }
    ShowSelected();
  }

  private void OnSaveClick(object sender, EventArgs e)
  {
    MainForm form = (MainForm)FindForm();
    form.GetTrainingPanel().SavePost(this);
    UpdateText();
    ShowSelected();
  }

  /// <summary>
  /// Builds the context menu, owned by the components container, with items in the order expand,
  /// save, edit.
  /// </summary>
  private void InitializeComponent()
  {
    components = new Container();
    contextMenu = new ContextMenuStrip(components);
    saveMenuItem = new ToolStripMenuItem();
    expandMenuItem = new ToolStripMenuItem();
    editMenuItem = new ToolStripMenuItem();
    contextMenu.SuspendLayout();
    SuspendLayout();
    contextMenu.Items.AddRange(new ToolStripItem[] { expandMenuItem, saveMenuItem, editMenuItem });
    contextMenu.Name = StringResources.LookupString(1782666914);
    contextMenu.Size = new Size(123, 70);
    saveMenuItem.Name = StringResources.LookupString(1782631095);
    saveMenuItem.Size = new Size(122, 22);
    saveMenuItem.Text = StringResources.LookupString(1782631058);
    expandMenuItem.Name = StringResources.LookupString(1782631055);
    expandMenuItem.Size = new Size(122, 22);
    expandMenuItem.Text = StringResources.LookupString(1782617561);
    editMenuItem.Name = StringResources.LookupString(1782631127);
    editMenuItem.Size = new Size(122, 22);
    editMenuItem.Text = StringResources.LookupString(1782617558);
    contextMenu.ResumeLayout(false);
    ResumeLayout(false);
  }
}
