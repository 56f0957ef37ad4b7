using NUnit.Framework;

[TestFixture]
public class BuildTests
{
    [Test]
    public void LookupStringGivesThePlaceholderWithoutTheTable()
    {
        Assert.AreEqual("_1782666278", StringResources.LookupString(1782666278));
    }
}
