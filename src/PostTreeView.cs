/*
 * User control that shows posts as a tree on the left and the chosen post's text in a rich text
 * box docked on the right. LoadPosts fills the tree from a web service with a root node for the
 * given id plus one child per sub-post, while LoadPostsFromUrl downloads a page and lists HTML
 * fragments cut from it as plain child nodes. The mouse handlers share _CurrentNode: MouseDown
 * records the PostNode under the pointer, then Click and DoubleClick act on it, with double-click
 * also loading and expanding its sub-posts.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.Web;
using System.Web.Services;
using System.Resources;
using System.Runtime;
using System.Media;
using System.Security;
using System.Security.Permissions;
using System.Net;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using System.Diagnostics;

internal sealed class PostTreeView : System.Windows.Forms.UserControl
{
    /// <summary>
    /// Reset on every MouseDown to the PostNode under the pointer, or null over empty space or a
    /// plain TreeNode; Click and DoubleClick read it, relying on MouseDown firing before them.
    /// </summary>
    private PostNode _CurrentNode;
    private System.ComponentModel.IContainer components;
    private TreeView tree;
    private Button speak;
    private Button play;
    private Button toKori;
    private ComboBox spRate;
    private Button boy;
    private RichTextBox _ShowText;
    /// <summary>
    ///
    /// </summary>
    internal PostTreeView() 
    {
        //
        // The InitializeComponent() call is required for Windows Forms designer support.
        //
        InitializeComponent();

    }


    
    /// <summary>
    /// 显示写字板
    /// </summary>
    /// <param name="id"></param>
    /// <param name="txt"></param>
    internal void LoadPosts(int id, string txt)
    {
        tree.Nodes.Clear();
        // The root is a post built from the caller's id and text with a fixed author and the
        // current time, so the tree has a PostNode root while only its children come from the
        // service.
        PostData newpost = new PostData(id, 0, txt, string.Empty, "admin", DateTime.Now, 0, 0);
        PostNode rootnode = new PostNode(newpost, _ShowText);
        tree.Nodes.Add(rootnode);
        rootnode.Text = txt;
        AudioText.PostService.PostService proxy = new AudioText.PostService.PostService();
        // Uses the application-wide cookie jar so this call carries the same cookies as the other
        // requests made through it.
        proxy.CookieContainer = AppState.cookieJar;
        AudioText.PostService.PostValueObject[] Posts = proxy.GetSubPosts(id);
        PostData[] thePosts = new PostData[Posts.Length];
        for (int i = 0; i < Posts.Length; i++)
        {
            //convert PostValueObject to Post
            thePosts[i] = new PostData(Posts[i]);
        }
        // An empty result leaves the root with no children.
        if (thePosts.Length > 0)
        {
            for (int i = 0; i < thePosts.Length; i++)
            {
                rootnode.Nodes.Add(new PostNode(thePosts[i], this._ShowText));
            }
        }
        // A completed load always leaves the control enabled.
        if (!this.Enabled)
        {
            this.Enabled = true;
        }
        rootnode.Expand();
    }

    /// <summary>
    /// 显示资讯
    /// </summary>
    /// <param name="url"></param>
    internal void LoadPostsFromUrl(string url, string txt)
    {
        tree.Nodes.Clear();
        Stream data = null;
        HttpWebResponse response = null;
        Stream stream2 = null;
        StreamReader reader = null;


        TreeNode rootNode = new TreeNode(txt);
        tree.Nodes.Add(rootNode);
        try
        {
            try
            {
                TextDownloader rss = new TextDownloader(url);
                BackgroundTaskForm redirect = new BackgroundTaskForm(rss, " ", "要分类转向");
                redirect.Left = 400;
                redirect.Top = 400;
                // The download runs behind a modal progress form; cancelling returns with only the
                // root node in the tree.
                if (redirect.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }
                string strcontent = rss.GetDownloadedText();
                redirect.Dispose();
                redirect = null;
                // Rewrites the class-bearing tags in both quote styles to bare <ul> and <div> so
                // the searches below can find them.
                strcontent = strcontent.Replace("<ul class=\"content_bullet\">", "<ul>").Replace("<ul class=\"content_bullet\">", "<ul>").Replace("<ul class='content_bullet'>", "<ul>");

                strcontent = strcontent.Replace("<div class=\"flow_content_bullet\">", "<div>").Replace("<div class=\"flow_content_bullet\">", "<div>").Replace("<div class='flow_content_bullet'>", "<div>");

                int startidx = strcontent.IndexOf("<ul>");
                int endidx = strcontent.LastIndexOf("<div>");
                // The fragment runs from the first <ul> to the last <div>; a <ul> at index 0, a
                // missing tag, or a last <div> before the first <ul> leaves the root empty.
                if (startidx > 0 && endidx > startidx)
                {
                    string substr = strcontent.Substring(startidx, endidx - startidx);
                    // Splitting on <li> and <div> gives one piece per entry; pieces of 10
                    // characters or fewer, or containing a script tag in any letter case, are
                    // dropped, and closing </li> tags are removed before the raw text becomes a
                    // node label.
                    string[] atleasetr = substr.Split(new string[] { "<li>", "<div>" }, StringSplitOptions.RemoveEmptyEntries);
                    if (atleasetr.Length > 0)
                    {
                        foreach (string item in atleasetr)
                        {
                            if (item.Length > 10 && item.ToUpper().IndexOf("<SCRIPT") < 0)
                            {
                                rootNode.Nodes.Add(item.Replace("</li>", string.Empty));
                            }
                        }
                    }

                }
                rootNode.Expand();
            }
            catch (IOException ex)
            {
                // Only I/O failures are shown and logged here; any other exception leaves the
                // method after the finally block runs.
                MessageBox.Show(ex.Message);
                LogWriter.WriteLog(ex.Message + "-" + ex.StackTrace);
            }
        }
        finally
        {
            // Each close has its own try so one failing close does not skip the others.
            if (reader != null)
            {
                try
                {
                    reader.Close();
                }
                catch (Exception e)
                {
                }
            }
            if (stream2 != null)
            {
                try
                {
                    stream2.Close();
                }
                catch (Exception e)
                {
                }
            }
            if (data != null)
            {
                try
                {
                    data.Close();
                }
                catch (Exception e)
                {
                }
            }
            if (response != null)
            {
                try
                {
                    response.Close();
                }
                catch (Exception e)
                {
                }
            }
        }
    }

    private void _copyContent(object sender, EventArgs e)
    {
        if (_CurrentNode != null)
        {
            PostNode cts = _CurrentNode;
            if (cts == null)
            {
                return;
            }
            // Shows the recorded node's content in the text box and colours the node red.
            _ShowText.Text = cts._p.Content;
            cts.ForeColor = Color.Red;

        }
    }

    /// <summary>
    /// 刷左帖子
    /// </summary>
    /// <param name="tid">ID</param>
    /// <param name="tt">标题</param>
    internal void ShowRootPosts(int tid, string tt)
    {
        // An empty tree gets a new collapsed PostNode root for tid; otherwise only the existing
        // root is collapsed and tid and tt are ignored, and the cast requires that root to be a
        // PostNode, which LoadPostsFromUrl's plain TreeNode root is not.
        if (tree.Nodes.Count == 0)
        {
            PostData MyRootPost = new PostData(tid, 0, tt, string.Empty, "admin", DateTime.Now, 0, 0);
            PostNode MyRootNode = new PostNode(MyRootPost, _ShowText);
            tree.Nodes.Add(MyRootNode);
            MyRootNode.SetExpanded(false);
            MyRootNode.Text = tt;
            return;
        }
        ((PostNode)tree.Nodes[0]).SetExpanded(false);
    }

    private void treeNodeClick(object sender, MouseEventArgs e)
    {
        _CurrentNode = null;
        TreeNode FoundNode = tree.GetNodeAt(e.X, e.Y);
        if (FoundNode is PostNode)
        {
            _CurrentNode = (PostNode)FoundNode;
        }

    }

    private void treeNodeDoubleClick(object sender, EventArgs e)
    {
        if (_CurrentNode != null)
        {
            PostNode cts = _CurrentNode;
            if (cts == null)
            {
                return;
            }
            // Sub-posts are loaded into the node before it is expanded, so the expansion shows
            // them, and its content replaces the text box contents.
            cts.LoadSubPosts(false);
            _ShowText.Text = cts._p.Content;
            cts.ForeColor = Color.Red;
            cts.Expand();

        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

	#region Visual Studio 生成的代码




    /// <summary>
    /// The four image buttons and the combo box are created hidden; the tree has a fixed position
    /// while _ShowText is docked right, and the tree's MouseDown, Click and DoubleClick handlers
    /// are wired here.
    /// </summary>
    private void InitializeComponent() {
        this.tree = new System.Windows.Forms.TreeView();
        this.speak = new System.Windows.Forms.Button();
        this.play = new System.Windows.Forms.Button();
        this.toKori = new System.Windows.Forms.Button();
        this.spRate = new System.Windows.Forms.ComboBox();
        this.boy = new System.Windows.Forms.Button();
        this._ShowText = new System.Windows.Forms.RichTextBox();
        base.SuspendLayout();
        this.tree.Location = new System.Drawing.Point(0, 3);
        this.tree.Name = "tree";
        this.tree.Size = new System.Drawing.Size(553, 457);
        this.tree.TabIndex = 0;
        this.tree.DoubleClick += new System.EventHandler(this.treeNodeDoubleClick);
        this.tree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeNodeClick);
        this.tree.Click += new System.EventHandler(this._copyContent);
        this.speak.BackColor = System.Drawing.Color.White;
        this.speak.Image = Images.GetBitmap04();
        this.speak.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.speak.Location = new System.Drawing.Point(497, 466);
        this.speak.Name = "speak";
        this.speak.Size = new System.Drawing.Size(26, 24);
        this.speak.TabIndex = 40;
        this.speak.UseVisualStyleBackColor = true;
        this.speak.Visible = false;
        this.play.BackColor = System.Drawing.Color.White;
        this.play.Image = Images.GetBitmap09();
        this.play.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.play.Location = new System.Drawing.Point(425, 467);
        this.play.Name = "play";
        this.play.Size = new System.Drawing.Size(26, 24);
        this.play.TabIndex = 41;
        this.play.UseVisualStyleBackColor = true;
        this.play.Visible = false;
        this.toKori.BackColor = System.Drawing.Color.White;
        this.toKori.Image = Images.GetBitmap05();
        this.toKori.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.toKori.Location = new System.Drawing.Point(522, 466);
        this.toKori.Name = "toKori";
        this.toKori.Size = new System.Drawing.Size(26, 24);
        this.toKori.TabIndex = 42;
        this.toKori.UseVisualStyleBackColor = true;
        this.toKori.Visible = false;
        this.spRate.FormattingEnabled = true;
        this.spRate.Location = new System.Drawing.Point(456, 469);
        this.spRate.Name = "spRate";
        this.spRate.Size = new System.Drawing.Size(39, 20);
        this.spRate.TabIndex = 44;
        this.spRate.Visible = false;
        this.boy.BackColor = System.Drawing.Color.White;
        this.boy.Image = Images.GetBitmap08();
        this.boy.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.boy.Location = new System.Drawing.Point(400, 467);
        this.boy.Name = "boy";
        this.boy.Size = new System.Drawing.Size(26, 24);
        this.boy.TabIndex = 43;
        this.boy.UseVisualStyleBackColor = true;
        this.boy.Visible = false;
        this._ShowText.Dock = System.Windows.Forms.DockStyle.Right;
        this._ShowText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._ShowText.Location = new System.Drawing.Point(579, 0);
        this._ShowText.Name = "_ShowText";
        this._ShowText.Size = new System.Drawing.Size(371, 500);
        this._ShowText.TabIndex = 45;
        this._ShowText.Text = "";
        base.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.Controls.Add(this._ShowText);
        base.Controls.Add(this.speak);
        base.Controls.Add(this.play);
        base.Controls.Add(this.toKori);
        base.Controls.Add(this.spRate);
        base.Controls.Add(this.boy);
        base.Controls.Add(this.tree);
        base.Name = "MyMSAgentUI";
        base.Size = new System.Drawing.Size(950, 500);
        base.ResumeLayout(false);
    }
    #endregion
}
