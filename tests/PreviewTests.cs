namespace XmlTool.Tests;

/// <summary>
/// Preview from the window for the client-only packages: the package is compared with the rows
/// seeded here, some of which it names and the database lacks.
/// </summary>
public class PreviewTests
{
    [Theory]
    [InlineData("MapObject", "INSERT INTO [Asset].[Map] ([MapId]) VALUES (1), (2);", "DistinctMapCount: 2, DistinctObjectIdCount: 2, MissingAssetMapCount: 1,")]
    [InlineData("Reward", "INSERT INTO [Asset].[ItemInfo] ([ItemId]) VALUES (5001), (5002), (6000);", "DistinctItemCodeCount: 3, MissingItemInfoCount: 1,")]
    [InlineData("Ride", "INSERT INTO [Asset].[DigimonBaseInfo] ([Type]) VALUES (1); INSERT INTO [Asset].[ItemInfo] ([ItemId]) VALUES (5001);", "DistinctOpenItemCount: 2, MissingDigimonBaseInfoCount: 1, MissingItemInfoCount: 1.")]
    [InlineData("Scene", "INSERT INTO [Asset].[Map] ([MapId]) VALUES (1);", "DistinctMapCount: 2, DistinctReferencedTargetCount: 3, MissingSceneTargetReferenceCount: 1, MissingAssetMapCount: 1,")]
    [InlineData("ServerTransfer", "INSERT INTO [Account].[Server] DEFAULT VALUES; INSERT INTO [Account].[Server] DEFAULT VALUES;", "DuplicateServerIndexCount: 1, CurrentAccountServerCount: 2,")]
    [InlineData("Tactics", "INSERT INTO [Asset].[DigimonBaseInfo] ([Type]) VALUES (1), (2); INSERT INTO [Asset].[ItemInfo] ([ItemId]) VALUES (5001), (5002), (5003);", "DistinctReferencedDigimonCount: 4, MissingDigimonBaseInfoCount: 2, DistinctReferencedItemCount: 4, MissingItemInfoCount: 1,")]
    public void Preview_counts_what_the_package_names_and_the_database_lacks(string profile, string seed, string counts)
    {
        var database = new TestDatabase();
        database.Execute(seed);
        using var driver = new FormDriver(FormDriver.Config(FormDriver.FixtureRoot, database.ConnectionString));
        driver.Select(profile);

        var log = driver.Press("previewButton");

        Assert.Equal("Preview complete", driver.Status);
        Assert.Contains($"{profile} preview complete. ", log);
        Assert.Contains(counts, log);
    }
}
