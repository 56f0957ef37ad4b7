using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace AudioText.PostService
{
    public delegate void UpdatePostCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    /// <summary>
    /// Client of the posts web service: threads and their replies.
    /// </summary>
    [WebServiceBinding(Name = "PostServiceSoap", Namespace = "http://tempuri.org/")]
    public class PostService : ServiceProxy
    {
        public event UpdatePostCompletedEventHandler UpdatePostCompleted;

        [SoapDocumentMethod]
        public PostValueObject[] GetSubPosts(int id)
        {
            return (PostValueObject[])Invoke("GetSubPosts", new object[] { id })[0];
        }

        [SoapDocumentMethod]
        public int InsertPost(int parentId, string body, string subject)
        {
            return (int)Invoke("InsertPost", new object[] { parentId, body, subject })[0];
        }

        [SoapDocumentMethod]
        public void UpdatePost(long id, string subject, string body)
        {
            Invoke("UpdatePost", new object[] { id, subject, body });
        }

        public void UpdatePostAsync(long id, string subject, string body, object userState)
        {
            InvokeAsync("UpdatePost", new object[] { id, subject, body }, OnUpdatePostCompleted, userState);
        }

        private void OnUpdatePostCompleted(object arg)
        {
            InvokeCompletedEventArgs result = (InvokeCompletedEventArgs)arg;
            if (UpdatePostCompleted != null)
                UpdatePostCompleted(this, new AsyncCompletedEventArgs(result.Error, result.Cancelled, result.UserState));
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
