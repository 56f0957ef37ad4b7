using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

[TestFixture]
public class BuildTests
{
    [Test]
    public void LookupStringGivesThePlaceholderWithoutTheTable()
    {
        Assert.AreEqual("_1782666278", StringResources.LookupString(1782666278));
    }

    [Test]
    public void LoggerWritesAnEntryThroughLogWriter()
    {
        string marker = "logger-test-" + System.Guid.NewGuid();
        Logger.LogError(marker, new IOException("disk"));
        string log = File.ReadAllText(Path.Combine(Application.LocalUserAppDataPath, "avtMaker.log"));
        StringAssert.Contains(marker, log);
        StringAssert.Contains("disk", log);
    }
}
