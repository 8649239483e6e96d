/*
 * Reads the BookInfo and DeckOption XML files into in-memory records and counts the rows of two
 * further XML files, then either reports those counts or replaces three Asset tables with the
 * records. LoadPackage drives the parsing through the Read* helpers, which throw
 * InvalidOperationException naming the row and field on bad input, so no database work starts
 * unless both required files parse fully. ImportReplace counts, deletes and reseeds the three
 * tables and inserts all rows inside one transaction, rolling back on any failure. Each DeckOption
 * row becomes one DeckBuff row and exactly three DeckBuffOption rows.
 */
using System.Globalization;
using System.Data;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

/// <summary>
/// Holds no state: every public call reloads all four XML files from the given paths, so validation
/// and import can each be called on its own.
/// </summary>
public static class DigimonBookAssetImporter
{
    /// <summary>
    /// Parses and checks the XML without touching a database, so the same XML errors ImportReplace
    /// would raise appear here; the Deleted and Inserted counts in the result stay at their
    /// defaults.
    /// </summary>
    public static DigimonBookImportSummary ValidateXml(
        string bookInfoXmlPath,
        string deckOptionXmlPath,
        string encyclopediaExceptionXmlPath,
        string deckCompositionXmlPath)
    {
        var package = LoadPackage(
            bookInfoXmlPath,
            deckOptionXmlPath,
            encyclopediaExceptionXmlPath,
            deckCompositionXmlPath);

        return BuildSummary(package);
    }

    public static DigimonBookImportSummary ImportReplace(
        string connectionString,
        string bookInfoXmlPath,
        string deckOptionXmlPath,
        string encyclopediaExceptionXmlPath,
        string deckCompositionXmlPath)
    {
        var package = LoadPackage(
            bookInfoXmlPath,
            deckOptionXmlPath,
            encyclopediaExceptionXmlPath,
            deckCompositionXmlPath);

        // Rejects the input before a connection is opened; a DeckOption file with no DeckOption
        // rows stops here rather than emptying the tables.
        if (package.BookInfos.Count == 0 || package.DeckBuffs.Count == 0)
        {
            throw new InvalidOperationException("Digimon_Book XML does not contain the required BookInfo or DeckOption records.");
        }

        using var connection = new SqlConnection(connectionString);
        connection.Open();
        // Every command below is bound to this transaction, so the deletes, reseeds and inserts
        // become visible together on Commit or not at all.
        using var transaction = connection.BeginTransaction();

        try
        {
            // Counts are taken inside the transaction before the deletes so the summary can report
            // how many rows each table held before replacement.
            var deletedDeckBuffOptionCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[DeckBuffOption];");
            var deletedDeckBuffCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[DeckBuff];");
            var deletedDeckBookInfoCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[DeckBookInfo];");

            // Deletes run DeckBuffOption, DeckBuff, then DeckBookInfo, and the inserts below run
            // in the reverse order.
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[DeckBuffOption];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[DeckBuff];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[DeckBookInfo];");
            // Resets each identity seed to 0 so the rewritten rows are numbered afresh instead of
            // continuing after the deleted rows' identity values.
            ExecuteNonQuery(connection, transaction, "DBCC CHECKIDENT(N'[Asset].[DeckBuffOption]', RESEED, 0);");
            ExecuteNonQuery(connection, transaction, "DBCC CHECKIDENT(N'[Asset].[DeckBuff]', RESEED, 0);");
            ExecuteNonQuery(connection, transaction, "DBCC CHECKIDENT(N'[Asset].[DeckBookInfo]', RESEED, 0);");

            using (var insertBookInfoCommand = new SqlCommand(
                       """
                       INSERT INTO [Asset].[DeckBookInfo]
                       ([OptionId], [Type], [Name], [Explain])
                       VALUES
                       (@OptionId, @Type, @Name, @Explain);
                       """,
                       connection,
                       transaction))
            {
                // Parameters are created once with a DBNull placeholder, then each loop pass
                // overwrites their values and re-executes the same command.
                AddParameter(insertBookInfoCommand, "@OptionId");
                AddParameter(insertBookInfoCommand, "@Type");
                AddParameter(insertBookInfoCommand, "@Name");
                AddParameter(insertBookInfoCommand, "@Explain");

                // Includes the synthetic OptionId 0 row that LoadBookInfos places first, so it is
                // inserted before the XML rows.
                foreach (var item in package.BookInfos)
                {
                    insertBookInfoCommand.Parameters["@OptionId"].Value = item.OptionId;
                    insertBookInfoCommand.Parameters["@Type"].Value = item.Type;
                    insertBookInfoCommand.Parameters["@Name"].Value = item.Name;
                    insertBookInfoCommand.Parameters["@Explain"].Value = item.Explain;
                    insertBookInfoCommand.ExecuteNonQuery();
                }
            }

            using (var insertDeckBuffCommand = new SqlCommand(
                       """
                       INSERT INTO [Asset].[DeckBuff]
                       ([GroupIdX], [GroupName], [Explain])
                       VALUES
                       (@GroupIdX, @GroupName, @Explain);
                       """,
                       connection,
                       transaction))
            {
                AddParameter(insertDeckBuffCommand, "@GroupIdX");
                AddParameter(insertDeckBuffCommand, "@GroupName");
                AddParameter(insertDeckBuffCommand, "@Explain");

                foreach (var item in package.DeckBuffs)
                {
                    insertDeckBuffCommand.Parameters["@GroupIdX"].Value = item.GroupIdX;
                    insertDeckBuffCommand.Parameters["@GroupName"].Value = item.GroupName;
                    insertDeckBuffCommand.Parameters["@Explain"].Value = item.Explain;
                    insertDeckBuffCommand.ExecuteNonQuery();
                }
            }

            using (var insertDeckBuffOptionCommand = new SqlCommand(
                       """
                       INSERT INTO [Asset].[DeckBuffOption]
                       ([GroupIdX], [Condition], [AtType], [OptionId], [Value], [Prob], [Time])
                       VALUES
                       (@GroupIdX, @Condition, @AtType, @OptionId, @Value, @Prob, @Time);
                       """,
                       connection,
                       transaction))
            {
                AddParameter(insertDeckBuffOptionCommand, "@GroupIdX");
                AddParameter(insertDeckBuffOptionCommand, "@Condition");
                AddParameter(insertDeckBuffOptionCommand, "@AtType");
                AddParameter(insertDeckBuffOptionCommand, "@OptionId");
                AddParameter(insertDeckBuffOptionCommand, "@Value");
                AddParameter(insertDeckBuffOptionCommand, "@Prob");
                AddParameter(insertDeckBuffOptionCommand, "@Time");

                // Holds three rows per DeckOption row, in the order BuildDeckBuffOptionRecords
                // produced them: random-option slot, direct slot 1, direct slot 2, then zero
                // padding.
                foreach (var item in package.DeckBuffOptions)
                {
                    insertDeckBuffOptionCommand.Parameters["@GroupIdX"].Value = item.GroupIdX;
                    insertDeckBuffOptionCommand.Parameters["@Condition"].Value = item.Condition;
                    insertDeckBuffOptionCommand.Parameters["@AtType"].Value = item.AtType;
                    insertDeckBuffOptionCommand.Parameters["@OptionId"].Value = item.OptionId;
                    insertDeckBuffOptionCommand.Parameters["@Value"].Value = item.Value;
                    insertDeckBuffOptionCommand.Parameters["@Prob"].Value = item.Prob;
                    insertDeckBuffOptionCommand.Parameters["@Time"].Value = item.Time;
                    insertDeckBuffOptionCommand.ExecuteNonQuery();
                }
            }

            // Commit happens before the summary is built, so any exception from here on has
            // already left the data committed.
            transaction.Commit();
            // Reuses the XML counts from BuildSummary and adds the pre-delete counts and the list
            // sizes that were just inserted.
            var summary = BuildSummary(package);
            return new DigimonBookImportSummary
            {
                BookInfoXmlRecordCount = summary.BookInfoXmlRecordCount,
                SyntheticBookInfoCount = summary.SyntheticBookInfoCount,
                DeckBuffRecordCount = summary.DeckBuffRecordCount,
                DeckBuffOptionRecordCount = summary.DeckBuffOptionRecordCount,
                EncyclopediaExceptionRecordCount = summary.EncyclopediaExceptionRecordCount,
                DeckCompositionRecordCount = summary.DeckCompositionRecordCount,
                DeletedDeckBookInfoCount = deletedDeckBookInfoCount,
                DeletedDeckBuffCount = deletedDeckBuffCount,
                DeletedDeckBuffOptionCount = deletedDeckBuffOptionCount,
                InsertedDeckBookInfoCount = package.BookInfos.Count,
                InsertedDeckBuffCount = package.DeckBuffs.Count,
                InsertedDeckBuffOptionCount = package.DeckBuffOptions.Count
            };
        }
        catch
        {
            // Undoes every delete, reseed and insert from this call, then rethrows the original
            // exception unchanged.
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Copies only XML-side counts; InsertedDeckBookInfoCount in ImportReplace equals
    /// BookInfoXmlRecordCount plus SyntheticBookInfoCount.
    /// </summary>
    private static DigimonBookImportSummary BuildSummary(DigimonBookImportPackage package)
    {
        return new DigimonBookImportSummary
        {
            BookInfoXmlRecordCount = package.BookInfoXmlRecordCount,
            SyntheticBookInfoCount = package.SyntheticBookInfoCount,
            DeckBuffRecordCount = package.DeckBuffs.Count,
            DeckBuffOptionRecordCount = package.DeckBuffOptions.Count,
            EncyclopediaExceptionRecordCount = package.EncyclopediaExceptionRecordCount,
            DeckCompositionRecordCount = package.DeckCompositionRecordCount
        };
    }

    /// <summary>
    /// BookInfo and DeckOption must exist and parse, while the EncyclopediaException and
    /// DeckComposition files are only counted and may be absent.
    /// </summary>
    private static DigimonBookImportPackage LoadPackage(
        string bookInfoXmlPath,
        string deckOptionXmlPath,
        string encyclopediaExceptionXmlPath,
        string deckCompositionXmlPath)
    {
        var deckBookInfos = LoadBookInfos(bookInfoXmlPath, out var bookInfoXmlRecordCount, out var syntheticBookInfoCount);
        var deckBuffs = new List<DeckBuffRecord>();
        var deckBuffOptions = new List<DeckBuffOptionRecord>();
        // Fills both lists in one pass, so DeckBuffOptions always holds three times as many
        // entries as DeckBuffs.
        LoadDeckOptions(deckOptionXmlPath, deckBuffs, deckBuffOptions);

        return new DigimonBookImportPackage
        {
            BookInfos = deckBookInfos,
            BookInfoXmlRecordCount = bookInfoXmlRecordCount,
            SyntheticBookInfoCount = syntheticBookInfoCount,
            DeckBuffs = deckBuffs,
            DeckBuffOptions = deckBuffOptions,
            EncyclopediaExceptionRecordCount = CountRows(encyclopediaExceptionXmlPath, "EncyclopediaExceptionTable", "EncyclopediaException"),
            DeckCompositionRecordCount = CountRows(deckCompositionXmlPath, "DeckCompositionTable", "DeckComposition")
        };
    }

    private static List<DeckBookInfoRecord> LoadBookInfos(string xmlPath, out int xmlRecordCount, out int syntheticCount)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("BookInfo.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root is null || root.Name.LocalName != "BookInfoTable")
        {
            throw new InvalidOperationException("BookInfo.xml root node must be <BookInfoTable>.");
        }

        // NOTE: The current server treats DeckBookInfo.Type as a Digimon_Book.OptionID enum
        // and only accepts values 1..6. Imported rows therefore keep Type aligned with OptionId.
        var deckBookInfos = new List<DeckBookInfoRecord>
        {
            new()
            {
                OptionId = 0,
                Type = 0,
                Name = "None",
                Explain = "None."
            }
        };
        // Fixed at one because exactly one row is added above regardless of XML content.
        syntheticCount = 1;
        xmlRecordCount = 0;

        // Only direct <BookInfo> children of the root are read; other elements are ignored, and
        // duplicate OptionId values are not rejected.
        foreach (var recordElement in root.Elements("BookInfo"))
        {
            xmlRecordCount++;
            // Row numbers are 1-based among <BookInfo> elements, e.g. the third one reports
            // "BookInfo row 3" in any error.
            var recordContext = $"BookInfo row {xmlRecordCount}";
            var optionId = ReadRequiredInt(recordElement, "OptionId", recordContext);
            if (optionId < 1 || optionId > 6)
            {
                throw new InvalidOperationException($"{recordContext} has unsupported OptionId '{optionId}'. Current server enum expects values 1 through 6.");
            }

            // Name is truncated to 200 characters after trimming and must not be empty; Explain
            // may be missing and becomes an empty string.
            deckBookInfos.Add(new DeckBookInfoRecord
            {
                OptionId = optionId,
                Type = optionId,
                Name = ReadRequiredTrimmedString(recordElement, "OptionName", 200, recordContext),
                Explain = ReadOptionalTrimmedString(recordElement, "OptionExplain", 200)
            });
        }

        return deckBookInfos;
    }

    private static void LoadDeckOptions(
        string xmlPath,
        List<DeckBuffRecord> deckBuffs,
        List<DeckBuffOptionRecord> deckBuffOptions)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("DeckOption.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root is null || root.Name.LocalName != "DeckOptionTable")
        {
            throw new InvalidOperationException("DeckOption.xml root node must be <DeckOptionTable>.");
        }

        var rowIndex = 0;
        // rowIndex is 1-based and only used to label errors; DeckBuff rows keep XML order.
        foreach (var recordElement in root.Elements("DeckOption"))
        {
            rowIndex++;
            var recordContext = $"DeckOption row {rowIndex}";
            var groupIndex = ReadRequiredInt(recordElement, "GroupIndex", recordContext);

            // GroupName is truncated to 250 characters, while Explain is trimmed but not truncated
            // here.
            deckBuffs.Add(new DeckBuffRecord
            {
                GroupIdX = groupIndex,
                GroupName = ReadRequiredTrimmedString(recordElement, "GroupName", 250, recordContext),
                Explain = recordElement.Element("Explain")?.Value?.Trim() ?? string.Empty
            });

            // Each of these six fields must hold exactly three <Value> integers, so indexes 0..2
            // are safe in the helpers below.
            var conditions = ReadTriplet(recordElement, "Condition", recordContext);
            var attackTypes = ReadTriplet(recordElement, "AttackType", recordContext);
            var options = ReadTriplet(recordElement, "Option", recordContext);
            var optionValues = ReadTriplet(recordElement, "OptionValue", recordContext);
            var probabilities = ReadTriplet(recordElement, "Probability", recordContext);
            var times = ReadTriplet(recordElement, "Time", recordContext);

            var optionRecords = BuildDeckBuffOptionRecords(
                groupIndex,
                conditions,
                attackTypes,
                options,
                optionValues,
                probabilities,
                times,
                recordContext);

            foreach (var optionRecord in optionRecords)
            {
                deckBuffOptions.Add(optionRecord);
            }
        }
    }

    /// <summary>
    /// Turns the six three-slot arrays of one DeckOption row into three table rows. Example:
    /// AttackType=[0,0,4], Option=[0,0,15], Probability=[30,0,0], Time=[0,0,0], Condition=[0,0,1]
    /// gives a slot-3 row with OptionId 4, Value 15, Prob 30, Time 0, Condition 2 and AtType 1,
    /// while slots 1 and 2 are skipped (condition 0) and two all-zero rows are padded in.
    /// </summary>
    private static List<DeckBuffOptionRecord> BuildDeckBuffOptionRecords(
        int groupId,
        IReadOnlyList<int> conditions,
        IReadOnlyList<int> atTypes,
        IReadOnlyList<int> optionIds,
        IReadOnlyList<int> optionValues,
        IReadOnlyList<int> probabilities,
        IReadOnlyList<int> times,
        string recordContext)
    {
        // Slot 3 stores random-option metadata: its AttackType holds the option id and its Option holds the value,
        // while the activation probability/time come from slot 1.
        // Slots 1/2 store directly granted options.
        var records = new List<DeckBuffOptionRecord>(3);

        // Slot 3 yields a row only when its AttackType is an option id 1..6 and its Option value
        // is not negative.
        if (IsDeckBookOptionId(atTypes[2]) && optionIds[2] >= 0)
        {
            // Without a probability or timer in slot 1 the row is written as always-on: Condition
            // 1 and zero AtType, Prob and Time.
            var hasActivationProbability = probabilities[0] > 0 || times[0] > 0;
            records.Add(new DeckBuffOptionRecord
            {
                GroupIdX = groupId,
                Condition = hasActivationProbability ? BuildActivationCondition(times[0]) : 1,
                AtType = hasActivationProbability ? NormalizeAtType(conditions[2], recordContext) : 0,
                OptionId = atTypes[2],
                Value = optionIds[2],
                Prob = hasActivationProbability ? probabilities[0] : 0,
                Time = hasActivationProbability ? times[0] : 0
            });
        }

        // Direct slots are added after the slot-3 row, so when slot 3 is used it always comes
        // first.
        AddDirectDeckBuffOptionRecord(records, groupId, 0, conditions, atTypes, optionIds, optionValues, probabilities, times, recordContext);
        AddDirectDeckBuffOptionRecord(records, groupId, 1, conditions, atTypes, optionIds, optionValues, probabilities, times, recordContext);

        // Pads with all-zero rows carrying the group id so each group always has exactly three
        // option rows.
        while (records.Count < 3)
        {
            records.Add(new DeckBuffOptionRecord
            {
                GroupIdX = groupId,
                Condition = 0,
                AtType = 0,
                OptionId = 0,
                Value = 0,
                Prob = 0,
                Time = 0
            });
        }

        // At most three rows can be added above, so Take(3) only guarantees the size.
        return records.Take(3).ToList();
    }

    private static void AddDirectDeckBuffOptionRecord(
        List<DeckBuffOptionRecord> records,
        int groupId,
        int index,
        IReadOnlyList<int> conditions,
        IReadOnlyList<int> atTypes,
        IReadOnlyList<int> optionIds,
        IReadOnlyList<int> optionValues,
        IReadOnlyList<int> probabilities,
        IReadOnlyList<int> times,
        string recordContext)
    {
        var condition = conditions[index];
        var optionId = optionIds[index];
        // A slot with condition 0 or an option id outside 1..6 adds nothing and its other values
        // are not validated.
        if (condition == 0 || !IsDeckBookOptionId(optionId))
        {
            return;
        }

        // Validated before the condition branch, so an out-of-range AtType throws even for an
        // always-on option.
        var atType = NormalizeAtType(atTypes[index], recordContext);
        var probability = probabilities[index];
        var time = times[index];

        if (condition == 1)
        {
            // Condition=1 options are always active, so probability and time are normalized away during import.
            probability = 0;
            time = 0;
        }
        else if (probability == 0 && time == 0 && index + 1 < probabilities.Count)
        {
            // Legacy XML sometimes places the usable activation probability/time in the paired slot.
            probability = probabilities[index + 1];
            time = times[index + 1];
        }

        records.Add(new DeckBuffOptionRecord
        {
            GroupIdX = groupId,
            Condition = NormalizeCondition(condition, time, recordContext),
            AtType = atType,
            OptionId = optionId,
            Value = optionValues[index],
            Prob = probability,
            Time = time
        });
    }

    /// <summary>
    /// Same 1..6 range that LoadBookInfos enforces for OptionId.
    /// </summary>
    private static bool IsDeckBookOptionId(int value)
    {
        return value is >= 1 and <= 6;
    }

    /// <summary>
    /// Maps a timer to the condition code: time 10 gives 3, time 0 or negative gives 2.
    /// </summary>
    private static int BuildActivationCondition(int time)
    {
        return time > 0 ? 3 : 2;
    }

    /// <summary>
    /// Accepts 0..3 and throws otherwise; a negative condition passes the zero check in
    /// AddDirectDeckBuffOptionRecord and fails here.
    /// </summary>
    private static int NormalizeCondition(int condition, int time, string recordContext)
    {
        if (condition is < 0 or > 3)
        {
            throw new InvalidOperationException($"{recordContext} has unsupported deck buff condition '{condition}'.");
        }

        // Any source activation timer means the option is timed, so those records become 3, otherwise 2.
        if (condition is 2 or 3)
        {
            return BuildActivationCondition(time);
        }

        return condition;
    }

    /// <summary>
    /// Only checks the range 0..2 and returns the value unchanged.
    /// </summary>
    private static int NormalizeAtType(int atType, string recordContext)
    {
        if (atType is < 0 or > 2)
        {
            throw new InvalidOperationException($"{recordContext} has unsupported deck buff attack type '{atType}'.");
        }

        return atType;
    }

    /// <summary>
    /// Returns 0 instead of throwing for a missing file or wrong root name, so these two files
    /// never block validation or import.
    /// </summary>
    private static int CountRows(string xmlPath, string expectedRootName, string elementName)
    {
        if (!File.Exists(xmlPath))
        {
            return 0;
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root is null || root.Name.LocalName != expectedRootName)
        {
            return 0;
        }

        // Counts only direct children with the given name; nested or differently named elements
        // are not included.
        return root.Elements(elementName).Count();
    }

    private static List<int> ReadTriplet(XElement parent, string containerElementName, string recordContext)
    {
        var container = parent.Element(containerElementName);
        if (container is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{containerElementName}'.");
        }

        // Every <Value> is parsed before the count check, so a non-integer value is reported with
        // its 1-based position, e.g. "Time[2]".
        var values = container
            .Elements("Value")
            .Select((element, index) => ReadIntValue(element, $"{recordContext}, {containerElementName}[{index + 1}]"))
            .ToList();

        // Both fewer and more than three values are rejected, which fixes the slot layout the
        // builders rely on.
        if (values.Count != 3)
        {
            throw new InvalidOperationException($"{recordContext} must contain exactly 3 values in '{containerElementName}', but found {values.Count}.");
        }

        return values;
    }

    private static int ReadIntValue(XElement element, string recordContext)
    {
        // Invariant culture with NumberStyles.Integer permits surrounding whitespace and a leading
        // sign but no thousands separators; an empty element fails.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Separates a missing element from an unparsable one so the error message names which case
    /// occurred.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var value = parent.Element(elementName);
        if (value is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        if (!int.TryParse(value.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{value.Value}'.");
        }

        return parsed;
    }

    /// <summary>
    /// Checks after trimming and truncation, so a whitespace-only element counts as missing.
    /// </summary>
    private static string ReadRequiredTrimmedString(XElement parent, string elementName, int maxLength, string recordContext)
    {
        var value = ReadOptionalTrimmedString(parent, elementName, maxLength);
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        return value;
    }

    private static string ReadOptionalTrimmedString(XElement parent, string elementName, int maxLength)
    {
        // A missing element yields an empty string; truncation keeps the first maxLength
        // characters, e.g. 250 characters with maxLength 200 keep the first 200.
        var value = parent.Element(elementName)?.Value?.Trim() ?? string.Empty;
        return value.Length <= maxLength ? value : value.Substring(0, maxLength);
    }

    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        var value = command.ExecuteScalar();
        // Converts the scalar returned by COUNT(*) to int with invariant culture.
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    private static void AddParameter(SqlCommand command, string name)
    {
        // DBNull is only a placeholder until the insert loops assign real values.
        command.Parameters.Add(new SqlParameter(name, DBNull.Value));
    }

    // ── Nested types ──────────────────────────────────────────────────────────

    private sealed class DigimonBookImportPackage
    {
        /// <summary>
        /// Includes the synthetic row, so its Count equals BookInfoXmlRecordCount plus
        /// SyntheticBookInfoCount.
        /// </summary>
        public List<DeckBookInfoRecord> BookInfos { get; init; } = [];
        public int BookInfoXmlRecordCount { get; init; }
        public int SyntheticBookInfoCount { get; init; }
        public int EncyclopediaExceptionRecordCount { get; init; }
        public int DeckCompositionRecordCount { get; init; }
        public List<DeckBuffRecord> DeckBuffs { get; init; } = [];
        public List<DeckBuffOptionRecord> DeckBuffOptions { get; init; } = [];
    }

    private sealed class DeckBookInfoRecord
    {
        public int OptionId { get; init; }
        /// <summary>
        /// Always equals OptionId, both for the synthetic row and for XML rows.
        /// </summary>
        public int Type { get; init; }
        public string Name { get; init; } = string.Empty;
        public string Explain { get; init; } = string.Empty;
    }

    private sealed class DeckBuffRecord
    {
        public int GroupIdX { get; init; }
        public string GroupName { get; init; } = string.Empty;
        public string Explain { get; init; } = string.Empty;
    }

    private sealed class DeckBuffOptionRecord
    {
        /// <summary>
        /// Shared with the owning DeckBuffRecord, linking each of its three option rows to that
        /// group.
        /// </summary>
        public int GroupIdX { get; init; }
        public int Condition { get; init; }
        public int AtType { get; init; }
        public int OptionId { get; init; }
        public int Value { get; init; }
        public int Prob { get; init; }
        public int Time { get; init; }
    }
}
