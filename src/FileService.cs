using System.Data;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace AudioText.FileService
{
    /// <summary>
    /// Client of the file web service: uploads, locks, profile fields and searches.
    /// </summary>
    [WebServiceBinding(Name = "FileServiceSoap", Namespace = "http://tempuri.org/")]
    public class FileService : ServiceProxy
    {
        [SoapDocumentMethod]
        public int GetNewFileID()
        {
            return (int)Invoke("GetNewFileID", new object[0])[0];
        }

        [SoapDocumentMethod]
        public void InsertFile(byte[] data, string fileName, int fileId, int need, int start, string hashName, string introduction, int major, int grade, int needHelp, string name)
        {
            Invoke("InsertFile", new object[] { data, fileName, fileId, need, start, hashName, introduction, major, grade, needHelp, name });
        }

        [SoapDocumentMethod]
        public void UploadMp3(byte[] data, string name, int fileId)
        {
            Invoke("UploadMp3", new object[] { data, name, fileId });
        }

        [SoapDocumentMethod]
        public void updateFileWithVersion(byte[] data, string fileName, int fileId, int start, string hashName, int version, float size, int accent)
        {
            Invoke("updateFileWithVersion", new object[] { data, fileName, fileId, start, hashName, version, size, accent });
        }

        [SoapDocumentMethod]
        public VersionTimeUserid LockFile(int fileId)
        {
            return (VersionTimeUserid)Invoke("LockFile", new object[] { fileId })[0];
        }

        [SoapDocumentMethod]
        public void CancelLock(int fileId)
        {
            Invoke("CancelLock", new object[] { fileId });
        }

        [SoapDocumentMethod]
        public int GetLatestVersion(int fileId)
        {
            return (int)Invoke("GetLatestVersion", new object[] { fileId })[0];
        }

        [SoapDocumentMethod]
        public AGMHIntroduction GetSearchableFields(int fileId)
        {
            return (AGMHIntroduction)Invoke("GetSearchableFields", new object[] { fileId })[0];
        }

        [SoapDocumentMethod]
        public void UpdateSearchableFields(int fileId, int grade, int accent, int major, string introduction, int needHelp)
        {
            Invoke("UpdateSearchableFields", new object[] { fileId, grade, accent, major, introduction, needHelp });
        }

        [SoapDocumentMethod]
        public DataTable SearchBySimpleKeyword(string keyword, int rangeStart, int rangeEnd)
        {
            return (DataTable)Invoke("SearchBySimpleKeyword", new object[] { keyword, rangeStart, rangeEnd })[0];
        }

        [SoapDocumentMethod]
        public int SearchBySimpleKeywordCount(string keyword)
        {
            return (int)Invoke("SearchBySimpleKeywordCount", new object[] { keyword })[0];
        }

        [SoapDocumentMethod]
        public DataTable AdvancedSearch(string criteria, int rangeStart, int rangeEnd)
        {
            return (DataTable)Invoke("AdvancedSearch", new object[] { criteria, rangeStart, rangeEnd })[0];
        }

        [SoapDocumentMethod]
        public int AdvancedSearchCount(string criteria)
        {
            return (int)Invoke("AdvancedSearchCount", new object[] { criteria })[0];
        }

        [SoapDocumentMethod]
        public DataTable SearchByFileId(int fileId)
        {
            return (DataTable)Invoke("SearchByFileId", new object[] { fileId })[0];
        }

        [SoapDocumentMethod]
        public int SearchByFileIdCount(int fileId)
        {
            return (int)Invoke("SearchByFileIdCount", new object[] { fileId })[0];
        }

        [SoapDocumentMethod]
        public DataTable GetTopNewHelpWanted(int rangeStart, int rangeEnd)
        {
            return (DataTable)Invoke("GetTopNewHelpWanted", new object[] { rangeStart, rangeEnd })[0];
        }

        [SoapDocumentMethod]
        public DataTable GetLatestNewRecords(int rangeStart, int rangeEnd)
        {
            return (DataTable)Invoke("GetLatestNewRecords", new object[] { rangeStart, rangeEnd })[0];
        }

        [SoapDocumentMethod]
        public DataTable GetLotsOfVoteNumberScoreSearchables(int[] fileIds, int[] versions)
        {
            return (DataTable)Invoke("GetLotsOfVoteNumberScoreSearchables", new object[] { fileIds, versions })[0];
        }
    }

    /// <summary>
    /// A file's profile fields.
    /// </summary>
    public class AGMHIntroduction
    {
        public int AccentID;
        public int MajorID;
        public int GradeID;
        public int NeedHelpID;
        public string Introduction;
    }

    /// <summary>
    /// A granted lock: the version number the edit will save under, the lock's time in seconds
    /// and its holder.
    /// </summary>
    public class VersionTimeUserid
    {
        public int Version;
        public int Time;
        public string Userid;
    }
}
