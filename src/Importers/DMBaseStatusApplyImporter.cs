/*
 * Reads three XML files from one folder into in-memory records: an evolution apply list, plus
 * tamer and digimon per-level stat tables. It then either only counts them (ValidateXml) or
 * replaces the matching rows in four SQL Server tables inside one transaction (ImportReplace).
 * Both entry points load the files in the same order, so a missing file or bad field throws before
 * any connection is opened. Tamer and digimon rows get a Type derived from each row's Id divided
 * by 1000, and tamer base stats come from the lowest-level row of each Type. StatusApply is
 * emptied completely, but the other tables lose only rows whose Type appears in the input.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace XmlTool.Importers;

public static class DMBaseStatusApplyImporter
{
    /// <summary>
    /// Parses all three files without touching the database. TamerBaseStatusRecordCount counts
    /// distinct tamer Types, which equals the number of rows BuildTamerBaseStatusRecords would
    /// produce, because it groups on the same key. Unlike ImportReplace, an empty
    /// EvolutionBaseApply list is not rejected here.
    /// </summary>
    public static DMBaseStatusApplyImportSummary ValidateXml(string xmlPath)
    {
        var statusApplyRecords = LoadRecords(xmlPath);
        // The tamer and digimon files are looked up in the same directory as xmlPath, under fixed
        // names.
        var tamerLevelRecords = LoadTamerLevelStatusRecords(ResolveSiblingXmlPath(xmlPath, "TamerBaseInfo.xml"));
        var digimonLevelRecords = LoadDigimonLevelStatusRecords(ResolveSiblingXmlPath(xmlPath, "DigimonBaseInfo.xml"));

        return new DMBaseStatusApplyImportSummary
        {
            RecordCount = statusApplyRecords.Count,
            TamerBaseStatusRecordCount = tamerLevelRecords.Select(x => x.Type).Distinct().Count(),
            TamerLevelStatusRecordCount = tamerLevelRecords.Count,
            DigimonLevelStatusRecordCount = digimonLevelRecords.Count
        };
    }

    /// <summary>
    /// Loads and validates everything first, then deletes and reinserts within a single
    /// transaction. If any statement fails, the catch block rolls everything back, so the tables
    /// keep their previous contents.
    /// </summary>
    public static DMBaseStatusApplyImportSummary ImportReplace(string connectionString, string xmlPath)
    {
        var statusApplyRecords = LoadRecords(xmlPath);
        var tamerLevelRecords = LoadTamerLevelStatusRecords(ResolveSiblingXmlPath(xmlPath, "TamerBaseInfo.xml"));
        var digimonLevelRecords = LoadDigimonLevelStatusRecords(ResolveSiblingXmlPath(xmlPath, "DigimonBaseInfo.xml"));
        var tamerBaseStatusRecords = BuildTamerBaseStatusRecords(tamerLevelRecords);
        // Checked before any database work, so an empty file can never wipe StatusApply and leave
        // nothing in its place.
        if (statusApplyRecords.Count == 0)
        {
            throw new InvalidOperationException("EvolutionBaseApply.xml does not contain any EvolutionBaseApply records.");
        }

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        // All deletes and inserts below share this transaction. Nothing is visible to other
        // sessions until the commit.
        using var transaction = connection.BeginTransaction();
        try
        {
            // The count is read before the delete so the summary can report how many StatusApply
            // rows were removed. The DELETE's own affected-row count is not used.
            var deletedCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[StatusApply];");
            // Only rows whose Type occurs in the parsed input are removed. Rows of other Types in
            // these tables survive the import.
            var deletedTamerLevelStatusCount = DeleteRowsForTypes(connection, transaction, "[Asset].[CharacterLevelStatus]", tamerLevelRecords.Select(x => x.Type));
            var deletedTamerBaseStatusCount = DeleteRowsForTypes(connection, transaction, "[Asset].[CharacterBaseStatus]", tamerBaseStatusRecords.Select(x => x.Type));
            var deletedDigimonLevelStatusCount = DeleteRowsForTypes(connection, transaction, "[Asset].[DigimonLevelStatus]", digimonLevelRecords.Select(x => x.Type));
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[StatusApply];");

            // Lets the loop below supply explicit Id values. It is switched off again after the
            // inserts, and also in the catch path.
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[StatusApply] ON;");

            const string insertRecordSql = """
INSERT INTO [Asset].[StatusApply]
([Id], [StageValue], [ApplyValue])
VALUES
(@Id, @StageValue, @ApplyValue);
""";

            using (var command = new SqlCommand(insertRecordSql, connection, transaction))
            {
                AddParameter(command, "@Id");
                AddParameter(command, "@StageValue");
                AddParameter(command, "@ApplyValue");

                // Ids are renumbered 1..N in file order on every import, whatever Ids existed
                // before. For example, three records get Ids 1, 2 and 3.
                var nextId = 1;
                foreach (var record in statusApplyRecords)
                {
                    command.Parameters["@Id"].Value = nextId++;
                    command.Parameters["@StageValue"].Value = record.StageValue;
                    command.Parameters["@ApplyValue"].Value = record.ApplyValue;
                    command.ExecuteNonQuery();
                }
            }

            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[StatusApply] OFF;");
            // Reseeds the identity to the record count, so the next row inserted without an
            // explicit Id continues after the imported ones. For example, after 3 records the next
            // generated Id is 4.
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[StatusApply]', RESEED, {statusApplyRecords.Count});");
            // Tamer base rows are derived from the same level records that are inserted on the
            // next line.
            InsertTamerBaseStatus(connection, transaction, tamerBaseStatusRecords);
            InsertTamerLevelStatus(connection, transaction, tamerLevelRecords);
            InsertDigimonLevelStatus(connection, transaction, digimonLevelRecords);

            transaction.Commit();

            return new DMBaseStatusApplyImportSummary
            {
                RecordCount = statusApplyRecords.Count,
                TamerBaseStatusRecordCount = tamerBaseStatusRecords.Count,
                TamerLevelStatusRecordCount = tamerLevelRecords.Count,
                DigimonLevelStatusRecordCount = digimonLevelRecords.Count,
                DeletedCount = deletedCount,
                InsertedCount = statusApplyRecords.Count,
                DeletedTamerBaseStatusCount = deletedTamerBaseStatusCount,
                DeletedTamerLevelStatusCount = deletedTamerLevelStatusCount,
                DeletedDigimonLevelStatusCount = deletedDigimonLevelStatusCount,
                InsertedTamerBaseStatusCount = tamerBaseStatusRecords.Count,
                InsertedTamerLevelStatusCount = tamerLevelRecords.Count,
                InsertedDigimonLevelStatusCount = digimonLevelRecords.Count
            };
        }
        catch
        {
            // IDENTITY_INSERT is switched off before the rollback. Any error from that attempt is
            // swallowed, so the original exception is what gets rethrown.
            TryDisableIdentityInsert(connection, transaction);
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Path.GetDirectoryName yields null or an empty string when xmlPath has no directory part. In
    /// that case the result is the bare file name, which resolves against the current directory.
    /// </summary>
    private static string ResolveSiblingXmlPath(string xmlPath, string fileName)
    {
        var baseDir = Path.GetDirectoryName(xmlPath);
        return Path.Combine(baseDir ?? string.Empty, fileName);
    }

    /// <summary>
    /// Requires the root element &lt;EvolutionBaseApplies&gt;. Each direct
    /// &lt;EvolutionBaseApply&gt; child becomes one record, and other children are ignored. The row
    /// index is 1-based and is used only in error messages.
    /// </summary>
    private static List<StatusApplyRecord> LoadRecords(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("EvolutionBaseApply.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root == null || root.Name.LocalName != "EvolutionBaseApplies")
        {
            throw new InvalidOperationException("EvolutionBaseApply.xml root node must be <EvolutionBaseApplies>.");
        }

        var records = new List<StatusApplyRecord>();
        var rowIndex = 0;
        foreach (var applyElement in root.Elements("EvolutionBaseApply"))
        {
            rowIndex++;
            var recordContext = BuildRecordContext(applyElement, rowIndex);
            records.Add(new StatusApplyRecord
            {
                StageValue = ReadRequiredInt(applyElement, "EvolutionType", recordContext),
                ApplyValue = ReadRequiredInt(applyElement, "EvolutionApplyValue", recordContext)
            });
        }

        return records;
    }

    /// <summary>
    /// Builds the label used in parse errors from the raw text, even when that text is not a valid
    /// integer. It uses "?" when EvolutionType is missing and adds the name only when it is
    /// non-blank. For example, row 2 with EvolutionType 3 and no name gives "EvolutionBaseApply row
    /// 2 (EvolutionType=3)".
    /// </summary>
    private static string BuildRecordContext(XElement applyElement, int rowIndex)
    {
        var evolutionType = applyElement.Element("EvolutionType")?.Value?.Trim() ?? "?";
        var evolutionName = applyElement.Element("EvolutionName")?.Value?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(evolutionName))
        {
            return $"EvolutionBaseApply row {rowIndex} (EvolutionType={evolutionType})";
        }

        return $"EvolutionBaseApply row {rowIndex} (EvolutionType={evolutionType}, EvolutionName={evolutionName})";
    }

    /// <summary>
    /// Separates a missing element from an unparsable one. Value joins all descendant text, and
    /// NumberStyles.Integer with the invariant culture accepts surrounding whitespace and a leading
    /// sign but no thousands separators. An empty element fails the parse.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Same rules as ReadRequiredInt, but 64-bit. It is used for Exp, which is divided by 100 only
    /// after being read, so raw values may exceed int range.
    /// </summary>
    private static long ReadRequiredLong(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        if (!long.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Requires the root &lt;CharacterList&gt; and reads each &lt;DMBaseInfo&gt; child as one level
    /// row. The row's Type comes from integer division of Id: Id 3042 gives 80000 + 3 = 80003. Exp
    /// is divided by 100 with truncation, so 12345 is stored as 123. MSValue is fixed at 0 for
    /// level rows.
    /// </summary>
    private static List<TamerLevelStatusRecord> LoadTamerLevelStatusRecords(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("TamerBaseInfo.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root == null || root.Name.LocalName != "CharacterList")
        {
            throw new InvalidOperationException("TamerBaseInfo.xml root node must be <CharacterList>.");
        }

        var records = new List<TamerLevelStatusRecord>();
        var rowIndex = 0;
        foreach (var infoElement in root.Elements("DMBaseInfo"))
        {
            rowIndex++;
            var recordContext = $"TamerBaseInfo row {rowIndex}";
            var id = ReadRequiredInt(infoElement, "Id", recordContext);
            var level = ReadRequiredInt(infoElement, "Level", recordContext);

            records.Add(new TamerLevelStatusRecord
            {
                Type = 80000 + (id / 1000),
                Level = level,
                ExpValue = ReadRequiredLong(infoElement, "Exp", recordContext) / 100L,
                HPValue = ReadRequiredInt(infoElement, "Hp", recordContext),
                DSValue = ReadRequiredInt(infoElement, "Ds", recordContext),
                MSValue = 0,
                DEValue = ReadRequiredInt(infoElement, "De", recordContext),
                EVValue = ReadRequiredInt(infoElement, "Ev", recordContext),
                CTValue = ReadRequiredInt(infoElement, "Ct", recordContext),
                ATValue = ReadRequiredInt(infoElement, "At", recordContext),
                HTValue = ReadRequiredInt(infoElement, "Ht", recordContext)
            });
        }

        return records;
    }

    /// <summary>
    /// Requires the root &lt;DigimonList&gt; and reads each &lt;DigiBaseInfo&gt; child. Id 45012
    /// gives ScaleType 45 and Type 31045. StatusId keeps the full Id, and Exp is divided by 100 as
    /// for tamers.
    /// </summary>
    private static List<DigimonLevelStatusRecord> LoadDigimonLevelStatusRecords(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("DigimonBaseInfo.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root == null || root.Name.LocalName != "DigimonList")
        {
            throw new InvalidOperationException("DigimonBaseInfo.xml root node must be <DigimonList>.");
        }

        var records = new List<DigimonLevelStatusRecord>();
        var rowIndex = 0;
        foreach (var infoElement in root.Elements("DigiBaseInfo"))
        {
            rowIndex++;
            var recordContext = $"DigimonBaseInfo row {rowIndex}";
            var statusId = ReadRequiredInt(infoElement, "Id", recordContext);
            var scaleType = statusId / 1000;

            records.Add(new DigimonLevelStatusRecord
            {
                Type = 31000 + scaleType,
                Level = ReadRequiredInt(infoElement, "Level", recordContext),
                ExpValue = ReadRequiredLong(infoElement, "Exp", recordContext) / 100L,
                HPValue = ReadRequiredInt(infoElement, "Hp", recordContext),
                DSValue = ReadRequiredInt(infoElement, "Ds", recordContext),
                MSValue = 0,
                DEValue = ReadRequiredInt(infoElement, "De", recordContext),
                EVValue = ReadRequiredInt(infoElement, "Ev", recordContext),
                CTValue = ReadRequiredInt(infoElement, "Ct", recordContext),
                ATValue = ReadRequiredInt(infoElement, "At", recordContext),
                HTValue = ReadRequiredInt(infoElement, "Ht", recordContext),
                StatusId = statusId,
                ScaleType = scaleType
            });
        }

        return records;
    }

    /// <summary>
    /// Produces one base record per Type, in order of each Type's first appearance. Only HP, DS, DE
    /// and AT are copied from the lowest-level row. MS comes from the Type alone, and the other
    /// stat columns are written as 0 on insert.
    /// </summary>
    private static List<TamerBaseStatusRecord> BuildTamerBaseStatusRecords(List<TamerLevelStatusRecord> tamerRecords)
    {
        return tamerRecords
            .GroupBy(x => x.Type)
            .Select(group =>
            {
                // This is the lowest Level present for the Type, not necessarily Level 1. OrderBy
                // is stable, so among rows with equal Level the first in file order wins.
                var levelOne = group.OrderBy(x => x.Level).First();
                return new TamerBaseStatusRecord
                {
                    Type = group.Key,
                    HPValue = levelOne.HPValue,
                    DSValue = levelOne.DSValue,
                    MSValue = ReadBaseMovementSpeed(group.Key, levelOne),
                    DEValue = levelOne.DEValue,
                    ATValue = levelOne.ATValue
                };
            })
            .ToList();
    }

    /// <summary>
    /// The result depends only on the Type. Types 80014 and above get 580, lower Types get 550. For
    /// example, tamer Id 14000 maps to Type 80014 and gets 580.
    /// </summary>
    private static int ReadBaseMovementSpeed(int type, TamerLevelStatusRecord levelOne)
    {
        return type >= 80014 ? 580 : 550;
    }

    /// <summary>
    /// Deduplicates and sorts the Types into a literal IN list; for example, [80002, 80001, 80002]
    /// becomes "80001,80002". Since the values are ints, the list holds only digits, commas and
    /// minus signs. No input returns 0 without running a query, because "IN ()" is not valid SQL.
    /// Otherwise it returns the number of rows deleted.
    /// </summary>
    private static int DeleteRowsForTypes(SqlConnection connection, SqlTransaction transaction, string tableName, IEnumerable<int> types)
    {
        var normalizedTypes = string.Join(",", types.Distinct().OrderBy(x => x));
        if (string.IsNullOrWhiteSpace(normalizedTypes))
        {
            return 0;
        }

        using var command = new SqlCommand($"DELETE FROM {tableName} WHERE [Type] IN ({normalizedTypes});", connection, transaction);
        return command.ExecuteNonQuery();
    }

    /// <summary>
    /// One command is reused, and its parameters are rebound for each record. Columns that the
    /// record does not carry are written as literal 0.
    /// </summary>
    private static void InsertTamerBaseStatus(SqlConnection connection, SqlTransaction transaction, List<TamerBaseStatusRecord> records)
    {
        const string sql = """
INSERT INTO [Asset].[CharacterBaseStatus]
([Type], [ASValue], [ARValue], [ATValue], [BLValue], [CTValue], [DEValue], [DSValue], [EVValue], [HPValue], [HTValue], [MSValue], [WSValue])
VALUES
(@Type, 0, 0, @ATValue, 0, 0, @DEValue, @DSValue, 0, @HPValue, 0, @MSValue, 0);
""";

        using var command = new SqlCommand(sql, connection, transaction);
        AddParameter(command, "@Type");
        AddParameter(command, "@ATValue");
        AddParameter(command, "@DEValue");
        AddParameter(command, "@DSValue");
        AddParameter(command, "@HPValue");
        AddParameter(command, "@MSValue");

        foreach (var record in records)
        {
            command.Parameters["@Type"].Value = record.Type;
            command.Parameters["@ATValue"].Value = record.ATValue;
            command.Parameters["@DEValue"].Value = record.DEValue;
            command.Parameters["@DSValue"].Value = record.DSValue;
            command.Parameters["@HPValue"].Value = record.HPValue;
            command.Parameters["@MSValue"].Value = record.MSValue;
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Uses the shared parameter set, so the names in this SQL must match those registered by
    /// AddStatusParameters.
    /// </summary>
    private static void InsertTamerLevelStatus(SqlConnection connection, SqlTransaction transaction, List<TamerLevelStatusRecord> records)
    {
        const string sql = """
INSERT INTO [Asset].[CharacterLevelStatus]
([Type], [Level], [ExpValue], [ASValue], [ARValue], [ATValue], [BLValue], [CTValue], [DEValue], [DSValue], [EVValue], [HPValue], [HTValue], [MSValue], [WSValue])
VALUES
(@Type, @Level, @ExpValue, 0, 0, @ATValue, 0, @CTValue, @DEValue, @DSValue, @EVValue, @HPValue, @HTValue, @MSValue, 0);
""";

        using var command = new SqlCommand(sql, connection, transaction);
        AddStatusParameters(command);

        foreach (var record in records)
        {
            BindStatusParameters(command, record);
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Adds StatusId and ScaleType on top of the shared level-status parameters, and binds both for
    /// every row.
    /// </summary>
    private static void InsertDigimonLevelStatus(SqlConnection connection, SqlTransaction transaction, List<DigimonLevelStatusRecord> records)
    {
        const string sql = """
INSERT INTO [Asset].[DigimonLevelStatus]
([Type], [Level], [ExpValue], [ASValue], [ARValue], [ATValue], [BLValue], [CTValue], [DEValue], [DSValue], [EVValue], [HPValue], [HTValue], [MSValue], [WSValue], [StatusId], [ScaleType])
VALUES
(@Type, @Level, @ExpValue, 0, 0, @ATValue, 0, @CTValue, @DEValue, @DSValue, @EVValue, @HPValue, @HTValue, @MSValue, 0, @StatusId, @ScaleType);
""";

        using var command = new SqlCommand(sql, connection, transaction);
        AddStatusParameters(command);
        AddParameter(command, "@StatusId");
        AddParameter(command, "@ScaleType");

        foreach (var record in records)
        {
            BindStatusParameters(command, record);
            command.Parameters["@StatusId"].Value = record.StatusId;
            command.Parameters["@ScaleType"].Value = record.ScaleType;
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Registers the eleven parameters shared by both level-status inserts, each starting as
    /// DBNull. BindStatusParameters assigns every one of them for each row.
    /// </summary>
    private static void AddStatusParameters(SqlCommand command)
    {
        AddParameter(command, "@Type");
        AddParameter(command, "@Level");
        AddParameter(command, "@ExpValue");
        AddParameter(command, "@ATValue");
        AddParameter(command, "@CTValue");
        AddParameter(command, "@DEValue");
        AddParameter(command, "@DSValue");
        AddParameter(command, "@EVValue");
        AddParameter(command, "@HPValue");
        AddParameter(command, "@HTValue");
        AddParameter(command, "@MSValue");
    }

    /// <summary>
    /// Takes the base class, so tamer and digimon level records bind through the same code.
    /// </summary>
    private static void BindStatusParameters(SqlCommand command, LevelStatusRecord record)
    {
        command.Parameters["@Type"].Value = record.Type;
        command.Parameters["@Level"].Value = record.Level;
        command.Parameters["@ExpValue"].Value = record.ExpValue;
        command.Parameters["@ATValue"].Value = record.ATValue;
        command.Parameters["@CTValue"].Value = record.CTValue;
        command.Parameters["@DEValue"].Value = record.DEValue;
        command.Parameters["@DSValue"].Value = record.DSValue;
        command.Parameters["@EVValue"].Value = record.EVValue;
        command.Parameters["@HPValue"].Value = record.HPValue;
        command.Parameters["@HTValue"].Value = record.HTValue;
        command.Parameters["@MSValue"].Value = record.MSValue;
    }

    /// <summary>
    /// Converts the first column of the first row to int using the invariant culture. This is used
    /// here for COUNT(*).
    /// </summary>
    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        var result = command.ExecuteScalar();
        return Convert.ToInt32(result, CultureInfo.InvariantCulture);
    }

    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// The parameter starts as DBNull without an explicit type. The SQL type is inferred from
    /// whatever value is assigned before execution.
    /// </summary>
    private static void AddParameter(SqlCommand command, string name)
    {
        command.Parameters.Add(new SqlParameter(name, DBNull.Value));
    }

    /// <summary>
    /// Swallows any failure, so the caller's rollback and rethrow still run.
    /// </summary>
    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction)
    {
        try
        {
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[StatusApply] OFF;");
        }
        catch
        {
        }
    }

    /// <summary>
    /// StageValue holds EvolutionType and ApplyValue holds EvolutionApplyValue. Both are inserted
    /// with a freshly assigned Id.
    /// </summary>
    private sealed class StatusApplyRecord
    {
        public required int StageValue { get; init; }
        public required int ApplyValue { get; init; }
    }

    /// <summary>
    /// Holds the columns common to both level-status tables. ExpValue is long because it comes from
    /// a 64-bit read divided by 100.
    /// </summary>
    private abstract class LevelStatusRecord
    {
        public required int Type { get; init; }
        public required int Level { get; init; }
        public required long ExpValue { get; init; }
        public required int ATValue { get; init; }
        public required int CTValue { get; init; }
        public required int DEValue { get; init; }
        public required int DSValue { get; init; }
        public required int EVValue { get; init; }
        public required int HPValue { get; init; }
        public required int HTValue { get; init; }
        public required int MSValue { get; init; }
    }

    private sealed class TamerLevelStatusRecord : LevelStatusRecord
    {
    }

    /// <summary>
    /// StatusId is the full source Id, and ScaleType is that Id divided by 1000. ScaleType is also
    /// the offset added to 31000 to form Type.
    /// </summary>
    private sealed class DigimonLevelStatusRecord : LevelStatusRecord
    {
        public required int StatusId { get; init; }
        public required int ScaleType { get; init; }
    }

    /// <summary>
    /// Holds only the five stats CharacterBaseStatus receives from input, keyed by Type. Its
    /// remaining columns are inserted as 0.
    /// </summary>
    private sealed class TamerBaseStatusRecord
    {
        public required int Type { get; init; }
        public required int ATValue { get; init; }
        public required int DEValue { get; init; }
        public required int DSValue { get; init; }
        public required int HPValue { get; init; }
        public required int MSValue { get; init; }
    }
}
