/*
 * Seeds saved rows, some of which point at a species the fixture lacks, then runs the Digimon_List
 * import from the window. One test checks that base info is replaced in file order and that saved
 * rows of the missing species are removed. The other breaks the base info table so the import
 * fails after its deletes, then checks that every seeded table still holds its rows.
 */
namespace XmlTool.Tests;

public class ImportDigimonListTests
{
    // The fixture holds species 1, 2 and 3; species 9 is saved in the database only.
    private static TestDatabase SeedSavedDigimon()
    {
        var database = new TestDatabase();
        // @p0 to @p3 take the trailing arguments in order, giving types 9 and 1; both rows are
        // removed by the import, which is the "Deleted 2" in the log.
        database.Execute("INSERT INTO [Asset].[DigimonBaseInfo] ([Type], [Name]) VALUES (@p0, @p1), (@p2, @p3);", 9, "Old", 1, "Old");
        // Only (1, 9) names species 9 as its current type, so one digimon is removed, and (1, 2)
        // and (3, 3) remain.
        database.Execute("INSERT INTO [Digimon].[Digimon] ([BaseType], [CurrentType]) VALUES (1, 2), (1, 9), (3, 3);");
        // Two of the three evolutions have type 9, matching "evolutions: 2", and type 2 survives.
        database.Execute("INSERT INTO [Digimon].[Evolution] ([Type]) VALUES (2), (9), (9);");
        // Only the type 9 row goes, which is "encyclopedia evolutions: 1".
        database.Execute("INSERT INTO [Character].[EncyclopediaEvolutions] ([DigimonBaseType]) VALUES (9), (3);");
        return database;
    }

    [Fact]
    public void Import_replaces_base_info_in_file_order_and_removes_saved_rows_of_missing_types()
    {
        var database = SeedSavedDigimon();
        using var driver = new FormDriver(FormDriver.Config(FormDriver.FixtureRoot, database.ConnectionString));
        driver.Select("Digimon_List");

        var log = driver.Press("importButton");

        Assert.Equal("Import complete", driver.Status);
        Assert.Contains("Digimon_List import complete. Deleted 2, inserted 3. Removed invalid saved digimon: 1, evolutions: 2, encyclopedia evolutions: 1.", log);
        Assert.Equal(["Confirm Replace Import", "Import Complete"], driver.DialogCaptions);
        Assert.Equal(["1:1:Agumon:65535:3", "2:2:Gabumon:65535:3", "3:3:Patamon:65535:3"],
            database.Column("SELECT [Id] || ':' || [Type] || ':' || [Name] || ':' || [HPValue] || ':' || [WSValue] FROM [Asset].[DigimonBaseInfo] ORDER BY [Id];"));
        Assert.Equal(["1:2", "3:3"], database.Column("SELECT [BaseType] || ':' || [CurrentType] FROM [Digimon].[Digimon] ORDER BY [Id];"));
        Assert.Equal(["2"], database.Column("SELECT [Type] FROM [Digimon].[Evolution];"));
        Assert.Equal(["3"], database.Column("SELECT [DigimonBaseType] FROM [Character].[EncyclopediaEvolutions];"));

        // The reseed makes the next generated id follow the imported ones.
        database.Execute("INSERT INTO [Asset].[DigimonBaseInfo] ([Type]) VALUES (4);");
        Assert.Equal(["4"], database.Column("SELECT [Id] FROM [Asset].[DigimonBaseInfo] WHERE [Type] = 4;"));
    }

    [Fact]
    public void Import_that_fails_half_way_leaves_the_tables_as_they_were()
    {
        var database = SeedSavedDigimon();
        // The insert is the last step: without its EvolutionType column it fails after the deletes ran.
        database.Execute("DROP TABLE [Asset].[DigimonBaseInfo]; CREATE TABLE [Asset].[DigimonBaseInfo] ([Id] INTEGER PRIMARY KEY, [Type] INTEGER, [Name] TEXT);");
        database.Execute("INSERT INTO [Asset].[DigimonBaseInfo] ([Type], [Name]) VALUES (9, 'Old');");
        using var driver = new FormDriver(FormDriver.Config(FormDriver.FixtureRoot, database.ConnectionString));
        driver.Select("Digimon_List");

        var log = driver.Press("importButton");

        Assert.Equal("Import failed", driver.Status);
        Assert.Contains("Digimon_List import failed:", log);
        // Type 9 surviving alone means the deletes that ran before the failing insert were undone
        // and no new row stayed.
        Assert.Equal(["9"], database.Column("SELECT [Type] FROM [Asset].[DigimonBaseInfo];"));
        Assert.Equal(3, database.Count("[Digimon].[Digimon]"));
        Assert.Equal(3, database.Count("[Digimon].[Evolution]"));
        Assert.Equal(2, database.Count("[Character].[EncyclopediaEvolutions]"));
    }
}
