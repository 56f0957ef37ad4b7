// Stand-in for the product's server (not the real one): the file web service.
using System.Data;
using System.Linq;
using System.Web.Services;

namespace AudioText.FileService
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class FileService : WebService
    {
        [WebMethod]
        public int GetNewFileID()
        {
            lock (Store.Sync)
            {
                FileRecord file = new FileRecord();
                file.Id = Store.NextFileId++;
                file.Owner = Store.RequireUser();
                Store.Files[file.Id] = file;
                return file.Id;
            }
        }

        /// <summary>
        /// The first version of a file: its package, name and profile fields.
        /// </summary>
        [WebMethod]
        public void InsertFile(byte[] data, string fileName, int fileId, int need, int start, string hashName, string introduction, int major, int grade, int needHelp, string name)
        {
            lock (Store.Sync)
            {
                string user = Store.RequireUser();
                FileRecord file;
                if (!Store.Files.TryGetValue(fileId, out file))
                {
                    file = new FileRecord();
                    file.Id = fileId;
                    file.Owner = user;
                    Store.Files[fileId] = file;
                    Store.NextFileId = System.Math.Max(Store.NextFileId, fileId + 1);
                }
                if (file.Owner != user)
                    throw Store.Refuse("File " + fileId + " belongs to another user");
                // The client sends the grade in need, the accent in major and the major in grade.
                file.Name = name;
                file.Introduction = introduction ?? string.Empty;
                file.Grade = need;
                file.Accent = major;
                file.Major = grade;
                file.NeedHelp = needHelp;
                file.WordsPerMinute = start;
                Store.AddVersion(file, 1, 0, user, Store.SavePackage(fileId, fileName, data), data);
            }
        }

        [WebMethod]
        public void UploadMp3(byte[] data, string name, int fileId)
        {
            lock (Store.Sync)
            {
                Store.RequireUser();
                Store.SaveFile(Store.GetFile(fileId).Id, name, data);
            }
        }

        /// <summary>
        /// A later version, built on the base version that the client sends last; the caller must
        /// hold the file's lock, which the upload then releases.
        /// </summary>
        [WebMethod]
        public void updateFileWithVersion(byte[] data, string fileName, int fileId, int start, string hashName, int version, float size, int accent)
        {
            lock (Store.Sync)
            {
                string user = Store.RequireUser();
                FileRecord file = Store.GetFile(fileId);
                if (file.LockHolder != user || file.LockExpires < System.DateTime.Now)
                    throw Store.Refuse("File " + fileId + " is not locked by " + user);
                Store.AddVersion(file, version, accent, user, Store.SavePackage(fileId, fileName, data), data);
                file.LockHolder = null;
            }
        }

        /// <summary>
        /// The file, refused while another user's lock on it runs.
        /// </summary>
        private static FileRecord FileNotLockedByOthers(int fileId, string user)
        {
            FileRecord file = Store.GetFile(fileId);
            if (file.LockHolder != null && file.LockHolder != user && file.LockExpires > System.DateTime.Now)
                throw Store.Refuse("File " + fileId + " is locked by another user");
            return file;
        }

        /// <summary>
        /// Locks a file for an edit; refused while another user's lock runs.
        /// </summary>
        [WebMethod]
        public VersionTimeUserid LockFile(int fileId)
        {
            lock (Store.Sync)
            {
                string user = Store.RequireUser();
                FileRecord file = FileNotLockedByOthers(fileId, user);
                file.LockHolder = user;
                file.LockExpires = System.DateTime.Now.AddSeconds(Store.LockSeconds);
                VersionTimeUserid result = new VersionTimeUserid();
                result.Version = file.LatestVersion + 1;
                result.Time = Store.LockSeconds;
                result.Userid = user;
                return result;
            }
        }

        [WebMethod]
        public void CancelLock(int fileId)
        {
            lock (Store.Sync)
            {
                string user = Store.RequireUser();
                FileRecord file = FileNotLockedByOthers(fileId, user);
                file.LockHolder = null;
            }
        }

        [WebMethod]
        public int GetLatestVersion(int fileId)
        {
            lock (Store.Sync)
                return Store.GetFile(fileId).LatestVersion;
        }

        [WebMethod]
        public AGMHIntroduction GetSearchableFields(int fileId)
        {
            lock (Store.Sync)
            {
                FileRecord file = Store.GetFile(fileId);
                AGMHIntroduction fields = new AGMHIntroduction();
                fields.AccentID = file.Accent;
                fields.MajorID = file.Major;
                fields.GradeID = file.Grade;
                fields.NeedHelpID = file.NeedHelp;
                fields.Introduction = file.Introduction;
                return fields;
            }
        }

        [WebMethod]
        public void UpdateSearchableFields(int fileId, int grade, int accent, int major, string introduction, int needHelp)
        {
            lock (Store.Sync)
            {
                string user = Store.RequireUser();
                FileRecord file = Store.GetFile(fileId);
                if (file.Owner != user)
                    throw Store.Refuse("File " + fileId + " belongs to another user");
                file.Grade = grade;
                file.Accent = accent;
                file.Major = major;
                file.Introduction = introduction ?? string.Empty;
                file.NeedHelp = needHelp;
            }
        }

        [WebMethod]
        public DataTable SearchBySimpleKeyword(string keyword, int rangeStart, int rangeEnd)
        {
            lock (Store.Sync)
                return Store.SearchTable(Store.Matching(keyword), rangeStart, rangeEnd);
        }

        [WebMethod]
        public int SearchBySimpleKeywordCount(string keyword)
        {
            lock (Store.Sync)
                return Store.Matching(keyword).Count();
        }

        /// <summary>
        /// The client builds its criteria from hidden texts; here they are matched as one keyword.
        /// </summary>
        [WebMethod]
        public DataTable AdvancedSearch(string criteria, int rangeStart, int rangeEnd)
        {
            return SearchBySimpleKeyword(criteria, rangeStart, rangeEnd);
        }

        [WebMethod]
        public int AdvancedSearchCount(string criteria)
        {
            return SearchBySimpleKeywordCount(criteria);
        }

        [WebMethod]
        public DataTable SearchByFileId(int fileId)
        {
            lock (Store.Sync)
                return Store.SearchTable(Store.Files.Values.Where(f => f.Id == fileId && f.Versions.Count > 0), 0, 0);
        }

        [WebMethod]
        public int SearchByFileIdCount(int fileId)
        {
            return SearchByFileId(fileId).Rows.Count;
        }

        [WebMethod]
        public DataTable GetTopNewHelpWanted(int rangeStart, int rangeEnd)
        {
            lock (Store.Sync)
                return Store.SearchTable(Store.Files.Values.Where(f => f.NeedHelp != 0 && f.Versions.Count > 0), rangeStart, rangeEnd);
        }

        [WebMethod]
        public DataTable GetLatestNewRecords(int rangeStart, int rangeEnd)
        {
            lock (Store.Sync)
                return Store.SearchTable(Store.Files.Values.Where(f => f.Versions.Count > 0), rangeStart, rangeEnd);
        }

        [WebMethod]
        public DataTable GetLotsOfVoteNumberScoreSearchables(int[] fileIds, int[] versions)
        {
            lock (Store.Sync)
            {
                DataTable table = new DataTable();
                for (int i = 0; i < fileIds.Length; i++)
                    Store.AddScoreRow(table, Store.GetFile(fileIds[i]), versions[i]);
                return table;
            }
        }
    }

    public class AGMHIntroduction
    {
        public int AccentID;
        public int MajorID;
        public int GradeID;
        public int NeedHelpID;
        public string Introduction;
    }

    public class VersionTimeUserid
    {
        public int Version;
        public int Time;
        public string Userid;
    }
}
