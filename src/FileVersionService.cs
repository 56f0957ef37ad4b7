using System.Data;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace AudioText.FileVersionService
{
    /// <summary>
    /// Client of the version web service: versions of a file, their scores, votes and locations.
    /// </summary>
    [WebServiceBinding(Name = "FileVersionServiceSoap", Namespace = "http://tempuri.org/")]
    public class FileVersionService : ServiceProxy
    {
        [SoapDocumentMethod]
        public int[] GetAllVersionsOfFileID(int fileId)
        {
            return (int[])Invoke("GetAllVersionsOfFileID", new object[] { fileId })[0];
        }

        [SoapDocumentMethod]
        public VersionUserid GetHighestScoreVersionAndContributorFromFile(int fileId)
        {
            return (VersionUserid)Invoke("GetHighestScoreVersionAndContributorFromFile", new object[] { fileId })[0];
        }

        [SoapDocumentMethod]
        public DataTable GetLatestVersionFileLocationsByFileIDs(string fileIds)
        {
            return (DataTable)Invoke("GetLatestVersionFileLocationsByFileIDs", new object[] { fileIds })[0];
        }

        [SoapDocumentMethod]
        public ZipRelativePathHashHostCode GetSomeVersionFileLocation(int fileId, int version)
        {
            return (ZipRelativePathHashHostCode)Invoke("GetSomeVersionFileLocation", new object[] { fileId, version })[0];
        }

        [SoapDocumentMethod]
        public VersionAverageScoreNumberOfVotesParentVersionUserid[] GetVoteNumberScoreOfAllVersions(int fileId)
        {
            return (VersionAverageScoreNumberOfVotesParentVersionUserid[])Invoke("GetVoteNumberScoreOfAllVersions", new object[] { fileId })[0];
        }

        [SoapDocumentMethod]
        public DataTable GetVoteNumberScoreSearchables(int fileId, int version)
        {
            return (DataTable)Invoke("GetVoteNumberScoreSearchables", new object[] { fileId, version })[0];
        }

        [SoapDocumentMethod]
        public VoteResult GetVoteResult(int fileId, int version)
        {
            return (VoteResult)Invoke("GetVoteResult", new object[] { fileId, version })[0];
        }

        [SoapDocumentMethod]
        public void SaveJst(byte[] data, int fileId, int version, string name)
        {
            Invoke("SaveJst", new object[] { data, fileId, version, name });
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

    /// <summary>
    /// The votes on one version: their count and average, and how many gave each score from 1 up.
    /// </summary>
    public class VoteResult
    {
        public int NumberOfVotes;
        public float AverageScore;
        public int[] ScoreCounts;
    }

    /// <summary>
    /// Where a version's file lies on its host, and its MD5 hash.
    /// </summary>
    public class ZipRelativePathHashHostCode
    {
        public string ZipRelativePath;
        public string Hash;
        public string HostCode;
    }
}
