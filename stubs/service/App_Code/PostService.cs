// Stand-in for the product's server (not the real one): the posts web service.
using System;
using System.Linq;
using System.Web.Services;

namespace AudioText.PostService
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class PostService : WebService
    {
        /// <summary>
        /// The posts under a file (its threads) or under a post (its replies), oldest first.
        /// </summary>
        [WebMethod]
        public PostValueObject[] GetSubPosts(int id)
        {
            lock (Store.Sync)
            {
                return Store.Posts.Values.Where(p => p.ParentId == id).OrderBy(p => p.Id).Select(p => new PostValueObject
                {
                    Id = p.Id,
                    ParentId = p.ParentId,
                    Subject = p.Subject,
                    Body = p.Body,
                    Author = p.Author,
                    PostTime = p.Time,
                    ReplyCount = Store.Posts.Values.Count(r => r.ParentId == p.Id)
                }).ToArray();
            }
        }

        [WebMethod]
        public int InsertPost(int parentId, string body, string subject)
        {
            lock (Store.Sync)
            {
                PostRecord post = new PostRecord();
                post.Author = Store.RequireUser();
                post.Id = Store.NextPostId++;
                post.ParentId = parentId;
                post.Subject = subject;
                post.Body = body;
                Store.Posts[post.Id] = post;
                return post.Id;
            }
        }

        [WebMethod]
        public void UpdatePost(long id, string subject, string body)
        {
            lock (Store.Sync)
            {
                string user = Store.RequireUser();
                PostRecord post;
                if (!Store.Posts.TryGetValue((int)id, out post))
                    throw Store.Refuse("No post " + id);
                if (post.Author != user)
                    throw Store.Refuse("Post " + id + " belongs to another user");
                post.Subject = subject;
                post.Body = body;
            }
        }
    }

    public class PostValueObject
    {
        public int Id;
        public int ParentId;
        public string Subject;
        public string Body;
        public string Author;
        public DateTime PostTime;
        public int ReplyCount;
    }
}
