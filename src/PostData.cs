using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// A post of the Posts tab: its id, the post or file it answers, its texts, and its replies once
/// loaded.
/// </summary>
internal sealed class PostData
{
    internal int Id;
    internal int ParentId;
    internal string Subject;
    internal string Body;
    internal string Author;
    internal DateTime PostTime;
    internal int ReplyCount;
    internal int Views;
    internal List<PostData> Replies;

    internal PostData(int id, int parentId, string subject, string body, string author, DateTime time, int replyCount, int views)
    {
        Id = id;
        ParentId = parentId;
        Subject = subject;
        Body = body;
        Author = author;
        PostTime = time;
        ReplyCount = replyCount;
        Views = views;
    }

    internal PostData(AudioText.PostService.PostValueObject post)
        : this(post.Id, post.ParentId, post.Subject, post.Body, post.Author, post.PostTime, post.ReplyCount, 0)
    {
    }

    internal int PostId
    {
        get { return Id; }
    }

    internal string Content
    {
        get { return Body; }
    }

    internal void AddReply(PostData reply)
    {
        if (Replies == null)
            Replies = new List<PostData>();
        Replies.Add(reply);
    }
}

/// <summary>
/// A node of the post tree for one post; its replies load from the posts service when asked.
/// </summary>
internal sealed class PostNode : TreeNode
{
    internal readonly PostData _p;
    private readonly RichTextBox textBox;
    private bool loaded;

    internal PostNode(PostData post, RichTextBox textBox)
        : base(post.Subject)
    {
        _p = post;
        this.textBox = textBox;
    }

    internal void SetExpanded(bool expanded)
    {
        if (expanded)
            Expand();
        else
            Collapse();
    }

    /// <summary>
    /// Adds the post's replies as child nodes, once unless reload is set.
    /// </summary>
    internal void LoadSubPosts(bool reload)
    {
        if (loaded && !reload)
            return;
        Nodes.Clear();
        _p.Replies = null;
        AudioText.PostService.PostService service = new AudioText.PostService.PostService();
        service.CookieContainer = AppState.cookieJar;
        foreach (AudioText.PostService.PostValueObject reply in service.GetSubPosts(_p.Id))
        {
            PostData data = new PostData(reply);
            _p.AddReply(data);
            Nodes.Add(new PostNode(data, textBox));
        }
        loaded = true;
    }
}
