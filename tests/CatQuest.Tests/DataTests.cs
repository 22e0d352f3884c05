using System.IO;
using System.Xml.Serialization;
using Xunit;

public class DataTests
{
    [Fact]
    public void CaveDatabaseReadsCavesWithTheirChests()
    {
        var xml = "<StaticCaveData><caves><cave id=\"cave_01\"><chests><id>chest_a</id><id>chest_b</id></chests></cave></caves></StaticCaveData>";
        var data = (StaticCaveData)new XmlSerializer(typeof(StaticCaveData)).Deserialize(new StringReader(xml));
        Assert.Equal("cave_01", data.caves[0].id);
        Assert.Equal(new[] { "chest_a", "chest_b" }, data.caves[0].chests);
    }
}
