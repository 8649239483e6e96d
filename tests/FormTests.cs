/*
 * Checks the main window at start-up and on preview: the profile list and button states, the
 * window staying up when config.txt is absent, and the preview of a package with no database step.
 * Test parallelization is turned off for the whole assembly. These tests need that because they
 * move or rewrite the one config.txt beside the program and open real forms.
 */
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XmlTool.Tests;

public class FormTests
{
    [Fact]
    public void Start_lists_supported_known_and_discovered_profiles()
    {
        using var driver = new FormDriver(FormDriver.Config(FormDriver.FixtureRoot));
        var names = driver.Profiles.Items.Cast<object>().Select(x => x.ToString()).ToList();

        // Comparing the list with its own case-insensitive ordering fails on any name that is out
        // of place, so the combo box must already hold its names sorted.
        Assert.Equal(names.OrderBy(x => x, StringComparer.OrdinalIgnoreCase), names);
        Assert.Contains("Digimon_List", names);
        Assert.Contains("Achieve", names);
        Assert.Contains("Model", names);
        Assert.Contains("Loose", names);
        // The expected total is 3 + 41 + 2 = 46 names, so adding a profile or a fixture folder
        // changes this number.
        Assert.Equal(3 + 41 + 2, names.Count);
        Assert.Contains("XML root path: " + FormDriver.FixtureRoot, driver.Log);

        driver.Select("Loose");
        Assert.False(driver.Control<Button>("validateButton").Enabled);
        Assert.Equal("Mapping pending", driver.Status);
        driver.Select("Digimon_List");
        Assert.True(driver.Control<Button>("importButton").Enabled);
    }

    [Fact]
    public void Start_without_config_keeps_the_window_up_with_config_missing()
    {
        var configPath = XmlTool.DatabaseHelper.GetConfigPath();
        var moved = configPath + ".moved";
        // Moving the file aside instead of deleting it lets the finally block restore it
        // unchanged.
        File.Move(configPath, moved);
        try
        {
            using var driver = new FormDriver(null);
            Assert.True(driver.Form.Visible);
            Assert.Equal("Config missing", driver.Status);
            Assert.Contains("Expected at: " + configPath, driver.Log);
            Assert.False(driver.Control<Button>("importButton").Enabled);

            // Preview reads the database for Quest, so it needs the config, as import does.
            driver.Select("Quest");
            var log = driver.Press("previewButton");
            Assert.Equal("Preview failed", driver.Status);
            Assert.Contains("Quest preview failed: config.txt is missing or invalid.", log);
        }
        finally
        {
            File.Move(moved, configPath);
        }
    }

    [Fact]
    public void Preview_of_a_package_without_a_database_step_shows_its_xml_summary()
    {
        using var driver = new FormDriver(FormDriver.Config(FormDriver.FixtureRoot));
        driver.Select("Buff");

        var log = driver.Press("previewButton");

        Assert.Equal("Preview complete", driver.Status);
        Assert.Contains("Buff preview complete. RecordCount: 2,", log);
        Assert.Contains("Preview Complete", driver.DialogCaptions);
    }
}
