using Microsoft.Data.SqlClient;

namespace XmlTool.Tests;

/// <summary>
/// A new, empty database of its own for one test, reached through the same client the importers
/// use. Values go in as parameters @p0, @p1, ...
/// </summary>
internal sealed class TestDatabase
{
    public string ConnectionString { get; } =
        $"Server=localhost;Database={Path.Combine(Path.GetTempPath(), "xmltool-tests", Guid.NewGuid().ToString("N"))}";

    public TestDatabase()
    {
        Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xmltool-tests"));
    }

    public int Execute(string sql, params object[] values)
    {
        using var connection = Open();
        using var command = Command(connection, sql, values);
        return command.ExecuteNonQuery();
    }

    /// <summary>Presses Import on the profile's fixture package against this database.</summary>
    public string Import(string profile, string? xmlRoot = null)
    {
        using var driver = new FormDriver(FormDriver.Config(xmlRoot ?? FormDriver.FixtureRoot, ConnectionString));
        driver.Select(profile);
        return driver.Press("importButton");
    }

    public long Count(string table) => Convert.ToInt64(Column($"SELECT COUNT(*) FROM {table};")[0]);

    /// <summary>The first column of every row the query returns, as text.</summary>
    public List<string> Column(string sql, params object[] values)
    {
        using var connection = Open();
        using var command = Command(connection, sql, values);
        using var reader = command.ExecuteReader();
        var column = new List<string>();
        while (reader.Read())
            column.Add(Convert.ToString(reader.GetValue(0)) ?? string.Empty);
        return column;
    }

    private SqlConnection Open()
    {
        var connection = new SqlConnection(ConnectionString);
        connection.Open();
        return connection;
    }

    private static SqlCommand Command(SqlConnection connection, string sql, object[] values)
    {
        var command = new SqlCommand(sql, connection);
        for (var i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue($"@p{i}", values[i]);
        return command;
    }
}
