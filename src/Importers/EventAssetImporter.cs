/*
 * Reads a single-sequence monthly reward list from a MonthlyEvent XML file and up to four time
 * reward groups from an Event.xml in the same folder, then either only reports counts or replaces
 * the Asset MonthlyEvent and TimeEvent tables with those rows. LoadPackage parses both files into
 * an EventPackage first, so a bad file fails before any database work starts. ImportReplace counts
 * the existing rows, deletes them and inserts the new ones with explicit Ids, all inside one
 * transaction. IDENTITY_INSERT is turned on for the monthly table and off again before the time
 * table gets it, because SQL Server allows it on only one table per session.
 */
using Microsoft.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace XmlTool.Importers;

public static class EventAssetImporter
{
    /// <summary>
    /// Highest number of Event.xml groups that are imported, taken in s_TableNo order; for example,
    /// 6 groups give 4 imported and 2 counted as ignored.
    /// </summary>
    private const int ServerTimeRewardGroupLimit = 4;

    /// <summary>
    /// Parses both files with the same rules as the import but opens no connection, so the deleted
    /// and inserted counts stay at zero, and empty record lists are reported rather than rejected.
    /// </summary>
    public static EventAssetImportSummary ValidateXml(string monthlyEventXmlPath)
    {
        var package = LoadPackage(monthlyEventXmlPath);

        return new EventAssetImportSummary
        {
            MonthlyRecordCount = package.MonthlyRecords.Count,
            TimeRewardGroupCount = package.TimeRewardGroupCount,
            IgnoredTimeRewardGroupCount = package.IgnoredTimeRewardGroupCount,
            TimeRewardRecordCount = package.TimeRewardRecords.Count
        };
    }

    public static EventAssetImportSummary ImportReplace(string connectionString, string monthlyEventXmlPath)
    {
        var package = LoadPackage(monthlyEventXmlPath);
        // Both checks come after parsing, because a file can parse yet yield no rows when every
        // item has a zero ItemId or ItemCount; this stops an import from emptying a table.
        if (package.MonthlyRecords.Count == 0)
        {
            throw new InvalidOperationException("MonthlyEvent.xml does not contain any monthly reward rows.");
        }

        if (package.TimeRewardRecords.Count == 0)
        {
            throw new InvalidOperationException("Event.xml does not contain any server-supported time reward rows.");
        }

        using var connection = new SqlConnection(connectionString);
        connection.Open();
        using var transaction = connection.BeginTransaction();

        try
        {
            // The counts are read inside the transaction before the deletes, so the summary
            // reports how many rows the replace removed.
            var deletedMonthlyCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[MonthlyEvent];");
            var deletedTimeRewardCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[TimeEvent];");

            // Monthly rows go first because ImportMonthlyEvents switches IDENTITY_INSERT off for
            // its table before ImportTimeRewards switches it on for the time table.
            ImportMonthlyEvents(connection, transaction, package.MonthlyRecords);
            ImportTimeRewards(connection, transaction, package.TimeRewardRecords);

            transaction.Commit();

            return new EventAssetImportSummary
            {
                MonthlyRecordCount = package.MonthlyRecords.Count,
                TimeRewardGroupCount = package.TimeRewardGroupCount,
                IgnoredTimeRewardGroupCount = package.IgnoredTimeRewardGroupCount,
                TimeRewardRecordCount = package.TimeRewardRecords.Count,

                DeletedMonthlyCount = deletedMonthlyCount,
                InsertedMonthlyCount = package.MonthlyRecords.Count,
                DeletedTimeRewardCount = deletedTimeRewardCount,
                InsertedTimeRewardCount = package.TimeRewardRecords.Count
            };
        }
        catch
        {
            // IDENTITY_INSERT is tried off for both tables, with each failure ignored, before the
            // rollback and rethrow, so the original exception is the one that propagates.
            TryDisableIdentityInsert(connection, transaction);
            transaction.Rollback();
            throw;
        }
    }

    private static EventPackage LoadPackage(string monthlyEventXmlPath)
    {
        // The monthly file is read first, so its errors are reported before Event.xml is even
        // located.
        var monthlyRecords = LoadMonthlyRecords(monthlyEventXmlPath);
        var timeRewardRecords = LoadTimeRewardRecords(
            ResolveSiblingXmlPath(monthlyEventXmlPath, "Event.xml"),
            out var groupCount,
            out var ignoredGroupCount);

        return new EventPackage
        {
            MonthlyRecords = monthlyRecords,
            TimeRewardRecords = timeRewardRecords,
            TimeRewardGroupCount = groupCount,
            IgnoredTimeRewardGroupCount = ignoredGroupCount
        };
    }

    private static List<MonthlyEventRecord> LoadMonthlyRecords(string xmlPath)
    {
        // Exactly one MonthlyEvent block is accepted; zero blocks and more than one block both
        // throw.
        var root = LoadRequiredRoot(xmlPath, "MonthlyEvents");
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

        var monthlyEvent = eventNodes[0];
        var items = monthlyEvent.Element("MonthlyItems");
        if (items == null)
        {
            throw new InvalidOperationException("MonthlyEvent.xml is missing the <MonthlyItems> node.");
        }

        var records = new List<MonthlyEventRecord>();
        // The day advances for every MonthlyItem, including skipped ones, so days keep their
        // position in the file: items (5,1), (0,3), (7,2) give records for day 1 and day 3 only.
        var currentDay = 1;
        foreach (var item in items.Elements("MonthlyItem"))
        {
            var recordContext = $"MonthlyEvent day {currentDay}";
            var itemId = ReadRequiredInt(item, "ItemId", recordContext);
            var itemCount = ReadRequiredInt(item, "ItemCount", recordContext);
            // A zero in either field marks an empty slot; it writes no row but still uses up a
            // day.
            if (itemId != 0 && itemCount != 0)
            {
                records.Add(new MonthlyEventRecord
                {
                    CurrentDay = currentDay,
                    ItemId = itemId,
                    ItemCount = itemCount
                });
            }

            currentDay++;
        }

        return records;
    }

    private static List<TimeRewardRecord> LoadTimeRewardRecords(
        string xmlPath,
        out int groupCount,
        out int ignoredGroupCount)
    {
        var root = LoadRequiredRoot(xmlPath, "Events");
        // Sorting reads s_TableNo from every Event block, and ToList forces that at once, so a
        // missing or non-integer s_TableNo throws here even in a block past the group limit.
        var eventNodes = root.Elements("Event")
            .OrderBy(x => ReadRequiredInt(x, "s_TableNo", "Event.xml Event block"))
            .ToList();
        if (eventNodes.Count == 0)
        {
            throw new InvalidOperationException("Event.xml does not contain any <Event> nodes.");
        }

        groupCount = eventNodes.Count;
        // Clamped at zero, so with 3 groups the ignored count is 0 rather than -1.
        ignoredGroupCount = Math.Max(0, eventNodes.Count - ServerTimeRewardGroupLimit);

        var records = new List<TimeRewardRecord>();
        for (var groupIndex = 0; groupIndex < Math.Min(ServerTimeRewardGroupLimit, eventNodes.Count); groupIndex++)
        {
            var eventNode = eventNodes[groupIndex];
            // s_TableNo is used only in error messages; the stored group number is the zero-based
            // position after sorting.
            var currentReward = ReadRequiredInt(eventNode, "s_TableNo", $"Event.xml reward group {groupIndex + 1}");
            var eventItems = eventNode.Element("EventItems");
            if (eventItems == null)
            {
                throw new InvalidOperationException(
                    $"Event.xml reward group {currentReward} is missing the <EventItems> node.");
            }

            // Slots are numbered from 1 and advance over skipped empty items, in the same way as
            // the monthly days.
            var rewardIndex = 1;
            foreach (var item in eventItems.Elements("EventItem"))
            {
                var recordContext = $"Event.xml reward group {currentReward}, item slot {rewardIndex}";
                var itemId = ReadRequiredInt(item, "ItemId", recordContext);
                var itemCount = ReadRequiredInt(item, "ItemCount", recordContext);
                if (itemId != 0 && itemCount != 0)
                {
                    records.Add(new TimeRewardRecord
                    {
                        CurrentReward = groupIndex,
                        RewardIndex = rewardIndex,
                        ItemId = itemId,
                        ItemCount = itemCount
                    });
                }

                rewardIndex++;
            }
        }

        return records;
    }

    private static void ImportMonthlyEvents(
        SqlConnection connection,
        SqlTransaction transaction,
        IReadOnlyList<MonthlyEventRecord> records)
    {
        // Deleting and then inserting Ids from 1 within the same transaction keeps the table's Ids
        // exactly 1 to N.
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[MonthlyEvent];");
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[MonthlyEvent] ON;");

        using (var insertCommand = new SqlCommand(
                   @"
INSERT INTO [Asset].[MonthlyEvent]
([Id], [CurrentDay], [ItemId], [ItemCount])
VALUES
(@Id, @CurrentDay, @ItemId, @ItemCount);",
                   connection,
                   transaction))
        {
            // Parameters are created once with DBNull and given new values for each row, so one
            // command object serves every insert.
            AddParameter(insertCommand, "@Id");
            AddParameter(insertCommand, "@CurrentDay");
            AddParameter(insertCommand, "@ItemId");
            AddParameter(insertCommand, "@ItemCount");

            var nextId = 1;
            foreach (var record in records)
            {
                insertCommand.Parameters["@Id"].Value = nextId++;
                insertCommand.Parameters["@CurrentDay"].Value = record.CurrentDay;
                insertCommand.Parameters["@ItemId"].Value = record.ItemId;
                insertCommand.Parameters["@ItemCount"].Value = record.ItemCount;
                insertCommand.ExecuteNonQuery();
            }

            // The reseed sets the identity to the row count, so with the Ids running 1 to N, a
            // later insert without an explicit Id continues after N.
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[MonthlyEvent] OFF;");
            ExecuteNonQuery(
                connection,
                transaction,
                $"DBCC CHECKIDENT(N'[Asset].[MonthlyEvent]', RESEED, {records.Count});");
        }
    }

    private static void ImportTimeRewards(
        SqlConnection connection,
        SqlTransaction transaction,
        IReadOnlyList<TimeRewardRecord> records)
    {
        // Follows the same delete, explicit Id, switch off and reseed sequence as the monthly
        // import.
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[TimeEvent];");
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[TimeEvent] ON;");

        using (var insertCommand = new SqlCommand(
                   @"
INSERT INTO [Asset].[TimeEvent]
([Id], [CurrentReward], [ItemId], [ItemCount], [RewardIndex])
VALUES
(@Id, @CurrentReward, @ItemId, @ItemCount, @RewardIndex);",
                   connection,
                   transaction))
        {
            AddParameter(insertCommand, "@Id");
            AddParameter(insertCommand, "@CurrentReward");
            AddParameter(insertCommand, "@ItemId");
            AddParameter(insertCommand, "@ItemCount");
            AddParameter(insertCommand, "@RewardIndex");

            var nextId = 1;
            foreach (var record in records)
            {
                insertCommand.Parameters["@Id"].Value = nextId++;
                insertCommand.Parameters["@CurrentReward"].Value = record.CurrentReward;
                insertCommand.Parameters["@ItemId"].Value = record.ItemId;
                insertCommand.Parameters["@ItemCount"].Value = record.ItemCount;
                insertCommand.Parameters["@RewardIndex"].Value = record.RewardIndex;
                insertCommand.ExecuteNonQuery();
            }

            // Switched off here as well, so no table is left with IDENTITY_INSERT on after a
            // successful import.
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[TimeEvent] OFF;");
            ExecuteNonQuery(
                connection,
                transaction,
                $"DBCC CHECKIDENT(N'[Asset].[TimeEvent]', RESEED, {records.Count});");
        }
    }

    private static XElement LoadRequiredRoot(string xmlPath, string expectedRootName)
    {
        // A missing file is checked first so the error names the file instead of coming from
        // XDocument.Load.
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException($"{Path.GetFileName(xmlPath)} not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        // Only the local name is compared, so a root element in an XML namespace with the expected
        // name still passes.
        if (root == null || root.Name.LocalName != expectedRootName)
        {
            throw new InvalidOperationException(
                $"{Path.GetFileName(xmlPath)} root node must be <{expectedRootName}>.");
        }

        return root;
    }

    private static string ResolveSiblingXmlPath(string xmlPath, string siblingFileName)
    {
        // A bare file name has an empty directory part and is rejected here rather than resolved
        // against the working directory.
        var directory = Path.GetDirectoryName(xmlPath);
        if (string.IsNullOrWhiteSpace(directory))
        {
            throw new InvalidOperationException($"Could not resolve directory for {xmlPath}.");
        }

        return Path.Combine(directory, siblingFileName);
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // Parses with invariant culture and NumberStyles.Integer, so surrounding whitespace and a
        // leading sign are accepted, while decimals, thousands separators and values outside the
        // int range throw with the record context.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException(
                $"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        var value = command.ExecuteScalar();
        // COUNT(*) returns an int, which Convert.ToInt32 passes through unchanged.
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    private static void AddParameter(SqlCommand command, string name)
    {
        command.Parameters.Add(new SqlParameter(name, DBNull.Value));
    }

    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction)
    {
        // Each table is handled separately, so a failure on the first table does not stop the
        // attempt on the second.
        foreach (var tableName in new[] { "[Asset].[MonthlyEvent]", "[Asset].[TimeEvent]" })
        {
            try
            {
                ExecuteNonQuery(connection, transaction, $"SET IDENTITY_INSERT {tableName} OFF;");
            }
            catch
            {
                // Ignore cleanup failures so the original import error remains visible.
            }
        }
    }

    /// <summary>
    /// Carries the parsed rows along with the group counts, so ValidateXml and ImportReplace build
    /// their summaries from the same data.
    /// </summary>
    private sealed class EventPackage
    {
        public List<MonthlyEventRecord> MonthlyRecords { get; init; } = new();
        public List<TimeRewardRecord> TimeRewardRecords { get; init; } = new();
        public int TimeRewardGroupCount { get; init; }
        public int IgnoredTimeRewardGroupCount { get; init; }
    }

    private sealed class MonthlyEventRecord
    {
        public int CurrentDay { get; init; }
        public int ItemId { get; init; }
        public int ItemCount { get; init; }
    }

    private sealed class TimeRewardRecord
    {
        /// <summary>
        /// Zero-based group position after sorting by s_TableNo, not the s_TableNo value.
        /// </summary>
        public int CurrentReward { get; init; }
        public int ItemId { get; init; }
        public int ItemCount { get; init; }
        /// <summary>
        /// One-based slot position within the group, counting skipped empty slots.
        /// </summary>
        public int RewardIndex { get; init; }
    }
}
