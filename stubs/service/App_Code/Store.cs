// Stand-in for the product's server (not the real one): the state its web services keep, in
// memory while the server runs, with uploaded files under files/ where the download jobs fetch
// them over HTTP.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Hosting;
using System.Web.Services.Protocols;

namespace AudioText
{
    public class FileRecord
    {
        public int Id;
        public string Owner;
        public string Name = string.Empty;
        public string Introduction = string.Empty;
        public int Grade, Accent, Major, NeedHelp, WordsPerMinute;
        public DateTime Created = DateTime.Now;
        public List<VersionRecord> Versions = new List<VersionRecord>();
        public string LockHolder;
        public DateTime LockExpires;
        public int Plays;

        public int LatestVersion
        {
            get { return Versions.Count == 0 ? 0 : Versions.Max(v => v.Version); }
        }
    }

    public class VersionRecord
    {
        public int Version;
        public int Parent;
        public string Userid;
        public string Path;
        public string Hash;
        public List<int> Votes = new List<int>();

        public float AverageScore
        {
            get { return Votes.Count == 0 ? 0f : (float)Votes.Average(); }
        }
    }

    public class PostRecord
    {
        public int Id, ParentId;
        public string Subject, Body, Author;
        public DateTime Time = DateTime.Now;
    }

    public static class Store
    {
        public const int LockSeconds = 1800;
        public static readonly object Sync = new object();
        public static readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
        // Passwords changed while the server runs, over those of App_Data/users.txt.
        public static readonly Dictionary<string, string> Passwords = new Dictionary<string, string>();
        public static readonly Dictionary<int, FileRecord> Files = new Dictionary<int, FileRecord>();
        public static readonly Dictionary<int, PostRecord> Posts = new Dictionary<int, PostRecord>();
        public static readonly List<string> Serials = new List<string>();
        public static readonly List<string> PlayHistory = new List<string>();
        public static int NextFileId = 1;
        // Threads hang under a file id, replies under a post id: post ids start above the file ids.
        public static int NextPostId = 1000001;

        public static string Root
        {
            get { return HostingEnvironment.ApplicationPhysicalPath; }
        }

        public static bool CheckPassword(string user, string password)
        {
            lock (Sync)
            {
                string changed;
                if (Passwords.TryGetValue(user, out changed))
                    return changed == password;
            }
            foreach (string line in File.ReadAllLines(Path.Combine(Root, "App_Data/users.txt")))
            {
                string[] parts = line.Split(' ');
                if (!line.StartsWith("#") && parts.Length == 2 && parts[0] == user && parts[1] == password)
                    return true;
            }
            return false;
        }

        public static string SessionToken()
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies["session"];
            return cookie == null ? null : cookie.Value;
        }

        /// <summary>
        /// The logged-in user of this call; refuses the call without a valid session cookie.
        /// </summary>
        public static string RequireUser()
        {
            string token = SessionToken();
            if (token == null || !Sessions.ContainsKey(token))
                throw Refuse("Not logged in");
            return Sessions[token];
        }

        public static SoapException Refuse(string message)
        {
            return new SoapException(message, SoapException.ClientFaultCode);
        }

        public static FileRecord GetFile(int id)
        {
            FileRecord file;
            if (!Files.TryGetValue(id, out file))
                throw Refuse("No file " + id);
            return file;
        }

        public static VersionRecord GetVersion(FileRecord file, int version)
        {
            VersionRecord found = file.Versions.FirstOrDefault(v => v.Version == version);
            if (found == null)
                throw Refuse("No version " + version + " of file " + file.Id);
            return found;
        }

        /// <summary>
        /// Keeps uploaded bytes under files/&lt;id&gt;/ and gives their path there.
        /// </summary>
        public static string SaveFile(int id, string name, byte[] data)
        {
            string relative = "files/" + id + "/" + Path.GetFileName(name);
            string path = Path.Combine(Root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return relative;
        }

        /// <summary>
        /// A version package: the client uploads its protected zip archive (FileIo's format) under
        /// a .wav name; it is kept under .frm, the extension by which the client's download
        /// unpacks such an archive.
        /// </summary>
        public static string SavePackage(int id, string name, byte[] data)
        {
            return SaveFile(id, Path.ChangeExtension(name, ".frm"), data);
        }

        public static void AddVersion(FileRecord file, int version, int parent, string user, string path, byte[] data)
        {
            file.Versions.RemoveAll(v => v.Version == version);
            VersionRecord record = new VersionRecord();
            record.Version = version;
            record.Parent = parent;
            record.Userid = user;
            record.Path = path;
            // The client's HashHelper checks a download against this: SHA-1, upper-case hex.
            using (SHA1 sha1 = SHA1.Create())
                record.Hash = BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", string.Empty);
            file.Versions.Add(record);
        }

        /// <summary>
        /// The rows of a search, one a file, newest first, from rangeStart (counted from 0) up to
        /// rangeEnd (not included); a rangeEnd of 0 takes them all. The columns are the ones the
        /// client's result grid reads by position: 2 the version, 3, 5, 6 and 7 the grade,
        /// accent, major and need-help ids of its category lists, 11 the score, 12 the file id,
        /// 13 the package path, 14 its hash and 15 the host code (empty: this host).
        /// </summary>
        public static DataTable SearchTable(IEnumerable<FileRecord> files, int rangeStart, int rangeEnd)
        {
            DataTable table = new DataTable("files");
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("owner", typeof(string));
            table.Columns.Add("version", typeof(int));
            table.Columns.Add("grade", typeof(int));
            table.Columns.Add("introduction", typeof(string));
            table.Columns.Add("accent", typeof(int));
            table.Columns.Add("major", typeof(int));
            table.Columns.Add("needHelp", typeof(int));
            table.Columns.Add("wordsPerMinute", typeof(int));
            table.Columns.Add("plays", typeof(int));
            table.Columns.Add("created", typeof(DateTime));
            table.Columns.Add("score", typeof(float));
            table.Columns.Add("fileId", typeof(int));
            table.Columns.Add("path", typeof(string));
            table.Columns.Add("hash", typeof(string));
            table.Columns.Add("hostCode", typeof(string));
            IEnumerable<FileRecord> page = files.OrderByDescending(f => f.Id);
            if (rangeEnd > 0)
                page = page.Skip(rangeStart).Take(rangeEnd - rangeStart);
            foreach (FileRecord f in page)
            {
                VersionRecord latest = GetVersion(f, f.LatestVersion);
                table.Rows.Add(f.Name, f.Owner, latest.Version, f.Grade, f.Introduction, f.Accent, f.Major, f.NeedHelp,
                    f.WordsPerMinute, f.Plays, f.Created, latest.AverageScore, f.Id, VersionPath(latest), latest.Hash, string.Empty);
            }
            return table;
        }

        /// <summary>
        /// Where the client's version download finds a version's package: the file host's version
        /// folder, which nginx.conf serves from files/.
        /// </summary>
        public static string VersionPath(VersionRecord record)
        {
            return "/up_load/deal_with_version_textrepository_shoulu" + record.Path.Substring("files".Length);
        }

        public static IEnumerable<FileRecord> Matching(string keyword)
        {
            string word = (keyword ?? string.Empty).ToLower();
            return Files.Values.Where(f => f.Versions.Count > 0 && (f.Name.ToLower().Contains(word) || f.Introduction.ToLower().Contains(word)));
        }

        /// <summary>
        /// The score row of one version of a file, in the columns the file list reads.
        /// </summary>
        public static void AddScoreRow(DataTable table, FileRecord file, int version)
        {
            if (table.Columns.Count == 0)
            {
                table.TableName = "scores";
                table.Columns.Add("versionID", typeof(uint));
                table.Columns.Add("ラベル", typeof(uint));
                table.Columns.Add("再生数", typeof(uint));
                table.Columns.Add("コメント数", typeof(uint));
                table.Columns.Add("追カ済フラグ", typeof(byte));
                table.Columns.Add("ニックネーム", typeof(string));
                table.Columns.Add("指定評価", typeof(float));
                table.Columns.Add("追カ最低回数", typeof(uint));
            }
            VersionRecord record = GetVersion(file, version);
            int comments = Posts.Values.Count(p => p.ParentId == file.Id);
            table.Rows.Add((uint)file.Id, (uint)version, (uint)file.Plays, (uint)comments, (byte)(version == file.LatestVersion ? 1 : 0),
                record.Userid, record.AverageScore, (uint)record.Votes.Count);
        }
    }
}
