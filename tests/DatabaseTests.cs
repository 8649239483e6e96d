/*
 * Both tests press the window's connection button through FormDriver, then call
 * DatabaseHelper.TestConnection directly, so the status label, the log line and the returned
 * message are all checked against one config.txt.
 */
namespace XmlTool.Tests;

public class DatabaseTests
{
    [Fact]
    public void Test_DB_Connection_reaches_the_shipped_config_database()
    {
        using var driver = new FormDriver(XmlTool.DatabaseHelper.LoadConfig());

        var line = driver.Press("testConnectionButton");

        Assert.Equal("Connection OK", driver.Status);
        Assert.Contains("Database connection successful.", line);
        Assert.True(XmlTool.DatabaseHelper.TestConnection(out var message));
        Assert.Equal("Connected to localhost, database XmlTool.", message);
    }

    [Fact]
    public void Test_DB_Connection_to_another_host_shows_the_reason()
    {
        var configPath = XmlTool.DatabaseHelper.GetConfigPath();
        var shipped = File.ReadAllText(configPath);
        // This overwrites the shared config.txt beside the program; the finally block writes the
        // saved text back, and serial test running keeps other tests from reading the edited file
        // in the meantime.
        File.WriteAllText(configPath, "XmlRootPath=XML\nConnectionString=Server=db.example.invalid;Database=XmlTool\n");
        try
        {
            using var driver = new FormDriver(null);

            var line = driver.Press("testConnectionButton");

            Assert.Equal("Connection Error", driver.Status);
            Assert.Contains("Database connection failed.", line);
            Assert.False(XmlTool.DatabaseHelper.TestConnection(out var message));
            Assert.Contains("'db.example.invalid'", message);
        }
        finally
        {
            File.WriteAllText(configPath, shipped);
        }
    }
}
