// Stand-in for the product's server (not the real one): the version web service.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Services;

namespace AudioText.FileVersionService
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class FileVersionService : WebService
    {
        [WebMethod]
        public int[] GetAllVersionsOfFileID(int fileId)
        {
            lock (Store.Sync)
                return Store.GetFile(fileId).Versions.Select(v => v.Version).OrderBy(v => v).ToArray();
        }

        [WebMethod]
        public VersionUserid GetHighestScoreVersionAndContributorFromFile(int fileId)
        {
            lock (Store.Sync)
            {
                VersionRecord best = Store.GetFile(fileId).Versions.OrderByDescending(v => v.AverageScore).ThenByDescending(v => v.Version).FirstOrDefault();
                if (best == null)
                    throw Store.Refuse("File " + fileId + " has no versions");
                VersionUserid result = new VersionUserid();
                result.Version = best.Version;
                result.Userid = best.Userid;
                return result;
            }
        }

        /// <summary>
        /// For each file id of a comma-separated list, its latest version.
        /// </summary>
        [WebMethod]
        public DataTable GetLatestVersionFileLocationsByFileIDs(string fileIds)
        {
            lock (Store.Sync)
            {
                DataTable table = new DataTable("latest");
                table.Columns.Add("versionID", typeof(uint));
                table.Columns.Add("latestVersion", typeof(uint));
                foreach (string id in fileIds.Split(','))
                {
                    FileRecord file;
                    if (Store.Files.TryGetValue(int.Parse(id), out file))
                        table.Rows.Add((uint)file.Id, (uint)file.LatestVersion);
                }
                return table;
            }
        }

        [WebMethod]
        public ZipRelativePathHashHostCode GetSomeVersionFileLocation(int fileId, int version)
        {
            lock (Store.Sync)
            {
                VersionRecord record = Store.GetVersion(Store.GetFile(fileId), version);
                ZipRelativePathHashHostCode location = new ZipRelativePathHashHostCode();
                location.ZipRelativePath = Store.VersionPath(record);
                location.Hash = record.Hash;
                location.HostCode = string.Empty;
                return location;
            }
        }

        [WebMethod]
        public VersionAverageScoreNumberOfVotesParentVersionUserid[] GetVoteNumberScoreOfAllVersions(int fileId)
        {
            lock (Store.Sync)
            {
                List<VersionAverageScoreNumberOfVotesParentVersionUserid> result = new List<VersionAverageScoreNumberOfVotesParentVersionUserid>();
                foreach (VersionRecord record in Store.GetFile(fileId).Versions.OrderBy(v => v.Version))
                {
                    VersionAverageScoreNumberOfVotesParentVersionUserid info = new VersionAverageScoreNumberOfVotesParentVersionUserid();
                    info.Version = record.Version;
                    info.AverageScore = record.AverageScore;
                    info.NumberOfVotes = record.Votes.Count;
                    info.ParentVersion = record.Parent;
                    info.Userid = record.Userid;
                    result.Add(info);
                }
                return result.ToArray();
            }
        }

        [WebMethod]
        public DataTable GetVoteNumberScoreSearchables(int fileId, int version)
        {
            lock (Store.Sync)
            {
                DataTable table = new DataTable();
                Store.AddScoreRow(table, Store.GetFile(fileId), version);
                return table;
            }
        }

        [WebMethod]
        public VoteResult GetVoteResult(int fileId, int version)
        {
            lock (Store.Sync)
            {
                VersionRecord record = Store.GetVersion(Store.GetFile(fileId), version);
                VoteResult result = new VoteResult();
                result.NumberOfVotes = record.Votes.Count;
                result.AverageScore = record.AverageScore;
                result.ScoreCounts = Enumerable.Range(1, 5).Select(score => record.Votes.Count(v => v == score)).ToArray();
                return result;
            }
        }

        /// <summary>
        /// Stores the version file the editor exported beside the version's package; the caller
        /// must be logged in.
        /// </summary>
        [WebMethod]
        public void SaveJst(byte[] data, int fileId, int version, string name)
        {
            lock (Store.Sync)
            {
                Store.RequireUser();
                Store.GetVersion(Store.GetFile(fileId), version);
                Store.SaveFile(fileId, name, data);
            }
        }
    }

    public class VersionUserid
    {
        public int Version;
        public string Userid;
    }

    public class VersionAverageScoreNumberOfVotesParentVersionUserid
    {
        public int Version;
        public float AverageScore;
        public int NumberOfVotes;
        public int ParentVersion;
        public string Userid;
    }

    public class VoteResult
    {
        public int NumberOfVotes;
        public float AverageScore;
        public int[] ScoreCounts;
    }

    public class ZipRelativePathHashHostCode
    {
        public string ZipRelativePath;
        public string Hash;
        public string HostCode;
    }
}
