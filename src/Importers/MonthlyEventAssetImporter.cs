/*
 * Reads one monthly reward sequence from an XML file and either just counts its non-empty days or
 * replaces every row of the [Asset].[MonthlyEvent] table with them. Both entry points go through
 * LoadRecords, which throws on the first structural or number error, so nothing reaches the
 * database unless the whole file parses. ImportReplace counts, deletes, inserts rows with explicit
 * Ids and reseeds the identity inside one transaction on one connection. Any failure switches
 * identity insert back off and rolls everything back, leaving the previous rows in place.
 */
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public static class MonthlyEventAssetImporter
{
    /// <summary>
    /// Returns only the number of records kept after placeholder days are skipped. Unlike
    /// ImportReplace, it does not reject a file whose kept count is zero.
    /// </summary>
    public static MonthlyEventImportSummary ValidateXml(string xmlPath)
    {
        var records = LoadRecords(xmlPath);
        return new MonthlyEventImportSummary
        {
            RecordCount = records.Count
        };
    }

    public static MonthlyEventImportSummary ImportReplace(string connectionString, string xmlPath)
    {
        var records = LoadRecords(xmlPath);
        // A file can parse and still yield zero records, for example when every MonthlyItem has
        // ItemId or ItemCount 0. This refusal comes before any connection is opened, so the table
        // is not touched.
        if (records.Count == 0)
        {
            throw new InvalidOperationException("MonthlyEvent.xml does not contain any monthly reward rows.");
        }

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        using var transaction = connection.BeginTransaction();
        try
        {
            // Counted inside the transaction and before the delete, so the summary reports exactly
            // the rows this replace removed.
            var deletedCount = ExecuteScalarInt(
                connection,
                transaction,
                "SELECT COUNT(*) FROM [Asset].[MonthlyEvent];");

            ExecuteNonQuery(
                connection,
                transaction,
                @"DELETE FROM [Asset].[MonthlyEvent];");

            // Needed because every row is inserted with an explicit Id. It must be switched off
            // again before the reseed, and also in the catch path.
            ExecuteNonQuery(
                connection,
                transaction,
                @"SET IDENTITY_INSERT [Asset].[MonthlyEvent] ON;");

            const string insertSql = @"
INSERT INTO [Asset].[MonthlyEvent]
([Id], [CurrentDay], [ItemId], [ItemCount])
VALUES
(@Id, @CurrentDay, @ItemId, @ItemCount);";

            // One command is prepared with placeholder parameters and reused; only the parameter
            // values change for each record.
            using (var insertCommand = new SqlCommand(insertSql, connection, transaction))
            {
                AddParameter(insertCommand, "@Id");
                AddParameter(insertCommand, "@CurrentDay");
                AddParameter(insertCommand, "@ItemId");
                AddParameter(insertCommand, "@ItemCount");

                // Ids run from 1 to N in record order and do not follow CurrentDay. For example,
                // kept days 1, 3 and 4 become Ids 1, 2 and 3.
                var nextId = 1;

                foreach (var record in records)
                {
                    insertCommand.Parameters["@Id"].Value = nextId++;
                    insertCommand.Parameters["@CurrentDay"].Value = record.CurrentDay;
                    insertCommand.Parameters["@ItemId"].Value = record.ItemId;
                    insertCommand.Parameters["@ItemCount"].Value = record.ItemCount;
                    insertCommand.ExecuteNonQuery();
                }
            }

            ExecuteNonQuery(
                connection,
                transaction,
                @"SET IDENTITY_INSERT [Asset].[MonthlyEvent] OFF;");

            // Sets the table's current identity value to N, the last explicit Id, so the next
            // identity-generated insert gets N plus the table's increment.
            ExecuteNonQuery(
                connection,
                transaction,
                $"DBCC CHECKIDENT(N'[Asset].[MonthlyEvent]', RESEED, {records.Count});");

            transaction.Commit();

            return new MonthlyEventImportSummary
            {
                RecordCount = records.Count,
                DeletedCount = deletedCount,
                InsertedCount = records.Count
            };
        }
        catch
        {
            // Runs before Rollback, while the transaction is still usable. Its own errors are
            // swallowed, so the bare throw rethrows the first exception with its stack trace.
            TryDisableIdentityInsert(connection, transaction);
            transaction.Rollback();
            throw;
        }
    }

    private static List<MonthlyEventRecord> LoadRecords(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("MonthlyEvent.xml not found.", xmlPath);
        }

        var xml = System.Xml.Linq.XDocument.Load(xmlPath);
        var root = xml.Root;
        if (root is null || root.Name.LocalName != "MonthlyEvents")
        {
            throw new InvalidOperationException("MonthlyEvent.xml root node must be <MonthlyEvents>.");
        }

        // Only direct children of the root are considered. Exactly one block is accepted, so both
        // an empty root and a second block fail before any item is read.
        var eventNodes = root.Elements("MonthlyEvent").ToList();
        if (eventNodes.Count == 0)
        {
            throw new InvalidOperationException("MonthlyEvent.xml does not contain any <MonthlyEvent> nodes.");
        }

        if (eventNodes.Count > 1)
        {
            throw new InvalidOperationException(
                "Current server MonthlyEvent schema expects a single monthly reward sequence, but MonthlyEvent.xml contains multiple <MonthlyEvent> blocks.");
        }

        var eventNode = eventNodes[0];
        var monthlyItemsNode = eventNode.Element("MonthlyItems");
        if (monthlyItemsNode is null)
        {
            throw new InvalidOperationException("MonthlyEvent.xml is missing the <MonthlyItems> node.");
        }

        var records = new List<MonthlyEventRecord>();
        // dayNumber advances once per MonthlyItem, whether the item is kept or skipped, so
        // CurrentDay is the item's 1-based position. For example, items (101,2), (0,0) and (205,1)
        // yield records for days 1 and 3.
        var dayNumber = 1;

        foreach (var monthlyItemNode in monthlyItemsNode.Elements("MonthlyItem"))
        {
            var recordContext = $"MonthlyEvent day {dayNumber}";
            // Both fields are parsed before the placeholder test, so a skipped row with a missing
            // or non-numeric field still aborts loading.
            var itemId = ReadRequiredInt(monthlyItemNode, "ItemId", recordContext);
            var itemCount = ReadRequiredInt(monthlyItemNode, "ItemCount", recordContext);

            // Preserve the file-provided day order by skipping empty placeholder rows.
            if (itemId == 0 || itemCount == 0)
            {
                dayNumber++;
                continue;
            }

            records.Add(new MonthlyEventRecord
            {
                CurrentDay = dayNumber,
                ItemId = itemId,
                ItemCount = itemCount
            });

            dayNumber++;
        }

        return records;
    }

    private static int ReadRequiredInt(System.Xml.Linq.XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // NumberStyles.Integer with invariant culture accepts surrounding whitespace and a leading
        // sign. So " -5 " parses, while "1,000" or "1.0" throws. element.Value joins all
        // descendant text.
        if (!int.TryParse(element.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private sealed class MonthlyEventRecord
    {
        public int CurrentDay { get; init; }
        public int ItemId { get; init; }
        public int ItemCount { get; init; }
    }

    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        var scalar = command.ExecuteScalar();
        return Convert.ToInt32(scalar, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    private static void AddParameter(SqlCommand command, string name)
    {
        // Each parameter starts as DBNull with no explicit type. Its SQL type is inferred once an
        // int value is assigned for each row.
        command.Parameters.Add(new SqlParameter(name, System.DBNull.Value));
    }

    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction)
    {
        try
        {
            ExecuteNonQuery(
                connection,
                transaction,
                @"SET IDENTITY_INSERT [Asset].[MonthlyEvent] OFF;");
        }
        catch
        {
            // Keep the original exception path intact.
        }
    }
}
