/*
 * Reads a ServerTransfer XML file into small records, validating each row, and condenses them into
 * a summary of counts. ValidateXml checks only the file and reports zero current account servers.
 * AssessDatabase parses the same way, then counts rows in [Account].[Server] over SQL. Both go
 * through LoadRecords, which throws InvalidOperationException at the first malformed row, so a
 * partly valid file yields no summary. Server names and limit values are checked but dropped; only
 * the index, the enable flag and the limit count reach the summary.
 */
using System.Globalization;

using Microsoft.Data.SqlClient;

using System.Xml.Linq;



namespace XmlTool.Importers;



public sealed class ServerTransferProfileSummary

{

    public int ServerTransferCount { get; init; }

    public int EnabledServerTransferCount { get; init; }

    public int LimitCount { get; init; }

    public int DuplicateServerIndexCount { get; init; }

    public int CurrentAccountServerCount { get; init; }

    /// <summary>
    /// Ascending, comma-separated indexes with duplicates kept, so indexes 3, 1, 3 give "1, 3, 3";
    /// "(none)" when there are no rows.
    /// </summary>
    public string ServerIndexes { get; init; } = string.Empty;

}



public static class ServerTransferProfileInspector

{

    public static ServerTransferProfileSummary ValidateXml(string serverTransferXmlPath)

    {

        var records = LoadRecords(serverTransferXmlPath);

        return BuildSummary(records, currentAccountServerCount: 0);

    }



    public static ServerTransferProfileSummary AssessDatabase(string connectionString, string serverTransferXmlPath)

    {

        // The XML is parsed before the connection opens, so a bad file fails without touching the
        // database.
        var records = LoadRecords(serverTransferXmlPath);

        using var connection = new SqlConnection(connectionString);

        connection.Open();

        var currentAccountServerCount = ExecuteScalarInt(connection, "SELECT COUNT(*) FROM [Account].[Server];");

        return BuildSummary(records, currentAccountServerCount);

    }



    private static ServerTransferProfileSummary BuildSummary(

        IReadOnlyList<ServerTransferRecord> records,

        int currentAccountServerCount)

    {

        return new ServerTransferProfileSummary

        {

            ServerTransferCount = records.Count,

            EnabledServerTransferCount = records.Count(x => x.Enable),

            LimitCount = records.Sum(x => x.LimitCount),

            DuplicateServerIndexCount = CountDuplicates(records.Select(x => x.ServerIndex)),

            CurrentAccountServerCount = currentAccountServerCount,

            ServerIndexes = records.Count == 0

                ? "(none)"

                : string.Join(", ", records.Select(x => x.ServerIndex).OrderBy(x => x))

        };

    }



    private static List<ServerTransferRecord> LoadRecords(string serverTransferXmlPath)

    {

        if (!File.Exists(serverTransferXmlPath))

        {

            throw new FileNotFoundException("ServerTransfer.xml not found.", serverTransferXmlPath);

        }



        var document = XDocument.Load(serverTransferXmlPath);

        var root = document.Root ?? throw new InvalidOperationException("ServerTransfer.xml is missing a root node.");

        if (root.Name.LocalName != "ServerTransferTable")

        {

            throw new InvalidOperationException("ServerTransfer.xml root node must be <ServerTransferTable>.");

        }



        var records = new List<ServerTransferRecord>();

        var rowOrdinal = 0;

        // Only direct ServerTransfer children are read and other elements are skipped; rowOrdinal
        // is 1-based and is used only to label error messages.
        foreach (var element in root.Elements("ServerTransfer"))

        {

            rowOrdinal++;

            var recordContext = $"ServerTransfer row {rowOrdinal}";

            var serverIndex = ReadRequiredInt(element, "ServerIndex", recordContext);

            var enable = ReadRequiredBool(element, "Enable", recordContext);

            // ServerName must be present, but any text, including empty, is accepted and
            // discarded.
            _ = ReadRequiredString(element, "ServerName", recordContext);



            // <Limits> is required but may be empty, which gives that row a limitCount of 0.
            var limits = element.Element("Limits") ?? throw new InvalidOperationException($"{recordContext} is missing required <Limits> node.");

            var limitCount = 0;

            foreach (var limit in limits.Elements("Limit"))

            {

                limitCount++;

                var limitContext = $"{recordContext} Limit row {limitCount}";

                _ = ReadRequiredInt(limit, "LimitType", limitContext);

                _ = ReadRequiredUlong(limit, "LimitValue", limitContext);

            }



            records.Add(new ServerTransferRecord(serverIndex, enable, limitCount));

        }



        return records;

    }



    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)

    {

        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        // NumberStyles.Integer with invariant culture permits surrounding whitespace and a leading
        // sign; text outside the int range fails here and throws.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))

        {

            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");

        }



        return value;

    }



    private static ulong ReadRequiredUlong(XElement parent, string elementName, string recordContext)

    {

        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        // A negative LimitValue fails ulong parsing and is rejected like non-numeric text.
        if (!ulong.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))

        {

            throw new InvalidOperationException($"{recordContext} has invalid unsigned long value in '{elementName}': '{element.Value}'.");

        }



        return value;

    }



    private static bool ReadRequiredBool(XElement parent, string elementName, string recordContext)

    {

        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        // bool.TryParse accepts only "true" or "false", ignoring case and surrounding whitespace,
        // so "1" or "yes" throws.
        if (!bool.TryParse(element.Value, out var value))

        {

            throw new InvalidOperationException($"{recordContext} has invalid bool value in '{elementName}': '{element.Value}'.");

        }



        return value;

    }



    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)

    {

        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        return element.Value;

    }



    private static int ExecuteScalarInt(SqlConnection connection, string sql)

    {

        using var command = new SqlCommand(sql, connection);

        // ExecuteScalar yields the first column of the first row, here the COUNT(*) result.
        var value = command.ExecuteScalar();

        return Convert.ToInt32(value, CultureInfo.InvariantCulture);

    }



    /// <summary>
    /// Counts surplus occurrences beyond the first of each value: 5, 5, 5, 7, 7 groups into 5
    /// (three) and 7 (two), giving 2 + 1 = 3.
    /// </summary>
    private static int CountDuplicates(IEnumerable<int> values)

    {

        return values

            .GroupBy(x => x)

            .Where(x => x.Count() > 1)

            .Sum(x => x.Count() - 1);

    }



    private sealed record ServerTransferRecord(int ServerIndex, bool Enable, int LimitCount);

}
