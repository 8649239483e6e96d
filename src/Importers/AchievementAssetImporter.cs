/*
 * Reads an achievement XML file into records of quest id, type and buff code, and counts the
 * entries in a separate header XML file. It can either just report those counts or replace the
 * whole [Asset].[Achievement] table. ImportReplace parses and checks every record before it opens
 * a connection, so a malformed file fails without touching the database. Inside one transaction it
 * counts the existing rows, deletes them, inserts each record with an explicit Id from 1 upward,
 * reseeds the identity and commits. Any failure there turns IDENTITY_INSERT off and rolls back.
 * The header file is only counted and never written.
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public sealed class AchievementAssetImportSummary
{
    public int RecordCount { get; init; }
    public int HeaderRecordCount { get; init; }
    public int DeletedCount { get; init; }
    public int InsertedCount { get; init; }
}

public static class AchievementAssetImporter
{
    /// <summary>
    /// Runs the same parsing and checks as an import without a database, so it throws the same file
    /// and field errors; DeletedCount and InsertedCount stay 0, and unlike ImportReplace an empty
    /// record list is not an error here.
    /// </summary>
    public static AchievementAssetImportSummary ValidateXml(string achieveXmlPath, string achieveHeaderXmlPath)
    {
        List<AchievementAssetRecord> records = LoadRecords(achieveXmlPath);
        int headerRecords = CountHeaderRecords(achieveHeaderXmlPath);
        return new AchievementAssetImportSummary
        {
            RecordCount = records.Count,
            HeaderRecordCount = headerRecords
        };
    }

    public static AchievementAssetImportSummary ImportReplace(string connectionString, string achieveXmlPath, string achieveHeaderXmlPath)
    {
        List<AchievementAssetRecord> records = LoadRecords(achieveXmlPath);
        int headerRecordCount = CountHeaderRecords(achieveHeaderXmlPath);
        // Checked before connecting, so an achievement file with no records cannot empty the
        // table.
        if (records.Count == 0)
        {
            throw new InvalidOperationException("Achieve.xml does not contain any AchieveSINFO records.");
        }

        using SqlConnection connection = new(connectionString);
        connection.Open();
        using SqlTransaction transaction = connection.BeginTransaction();

        try
        {
            // Counted inside the transaction just before the delete, so DeletedCount is the number
            // of rows this delete removes.
            int deleted = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[Achievement];");

            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[Achievement];");
            // Lets the loop below write explicit Id values into the identity column; it is
            // switched off again both on success and in the catch.
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Achievement] ON;");

            const string insertSql =
                """
                INSERT INTO [Asset].[Achievement]
                ([Id], [QuestId], [Type], [BuffId])
                VALUES
                (@Id, @QuestId, @Type, @BuffId);
                """;

            using SqlCommand command = new(insertSql, connection, transaction);
            // Each parameter is created once with DBNull and then overwritten for every row, so
            // one prepared command serves the whole loop.
            AddParameter(command, "@Id");
            AddParameter(command, "@QuestId");
            AddParameter(command, "@Type");
            AddParameter(command, "@BuffId");

            // Ids follow document order and ignore anything in the XML: three records become Ids
            // 1, 2 and 3.
            int id = 1;
            foreach (AchievementAssetRecord record in records)
            {
                command.Parameters["@Id"].Value = id++;
                command.Parameters["@QuestId"].Value = record.QuestId;
                command.Parameters["@Type"].Value = record.Type;
                command.Parameters["@BuffId"].Value = record.BuffId;
                command.ExecuteNonQuery();
            }

            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Achievement] OFF;");
            // Reseeds to the last explicit Id so later generated Ids continue after it; with three
            // records the seed is 3, and with an increment of 1 the next generated Id is 4.
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[Achievement]', RESEED, {records.Count});");

            transaction.Commit();

            return new AchievementAssetImportSummary
            {
                RecordCount = records.Count,
                HeaderRecordCount = headerRecordCount,
                DeletedCount = deleted,
                InsertedCount = records.Count
            };
        }
        catch
        {
            // Cleanup runs before the rollback; a failure in it is swallowed so that the original
            // exception is what throw passes on.
            TryDisableIdentityInsert(connection, transaction);
            transaction.Rollback();
            throw;
        }
    }

    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction)
    {
        try
        {
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Achievement] OFF;");
        }
        catch
        {
            // Ignore cleanup failures; original import error must be preserved.
        }
    }

    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using SqlCommand command = new(sql, connection, transaction);
        object? value = command.ExecuteScalar();
        // COUNT(*) comes back boxed, so it is converted rather than cast.
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using SqlCommand command = new(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    private static void AddParameter(SqlCommand command, string name)
    {
        command.Parameters.Add(new SqlParameter(name, DBNull.Value));
    }

    private static List<AchievementAssetRecord> LoadRecords(string xmlPath)
    {
        // A missing achievement file is an error, whereas a missing header file only counts as 0
        // records.
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("Achieve.xml not found.", xmlPath);
        }

        XDocument document = XDocument.Load(xmlPath);
        XElement? root = document.Root;
        if (root == null || root.Name.LocalName != "AchieveSINFOs")
        {
            throw new InvalidOperationException("Achieve.xml root node must be <AchieveSINFOs>.");
        }

        List<AchievementAssetRecord> records = new();

        int rowIndex = 0;
        // Only direct AchieveSINFO children are read; rowIndex is 1-based and only feeds error
        // messages.
        foreach (XElement achieveElement in root.Elements("AchieveSINFO"))
        {
            rowIndex++;
            string recordContext = BuildRecordContext(achieveElement, rowIndex);
            // QuestId is narrowed to short, while type and buff code stay int.
            short questId = ReadRequiredShort(achieveElement, "s_nQuestID", recordContext);
            int type = ReadRequiredInt(achieveElement, "s_nType", recordContext);
            int buffCode = ReadRequiredInt(achieveElement, "s_nBuffCode", recordContext);

            records.Add(new AchievementAssetRecord
            {
                RecordContext = recordContext,
                QuestId = questId,
                Type = type,
                BuffId = buffCode
            });
        }

        return records;
    }

    private static int CountHeaderRecords(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            return 0;
        }

        XDocument document = XDocument.Load(xmlPath);
        XElement? root = document.Root;
        // Counts only direct sINFO children of the root.
        return root == null ? 0 : root.Elements("sINFO").Count();
    }

    private static string BuildRecordContext(XElement achieveElement, int rowIndex)
    {
        // An absent quest id shows as "?" and the name appears only when non-blank, giving for
        // example "Achieve row 2 (QuestId=15)".
        string questId = achieveElement.Element("s_nQuestID")?.Value?.Trim() ?? "?";
        string name = achieveElement.Element("s_szName")?.Value?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(name))
        {
            return $"Achieve row {rowIndex} (QuestId={questId})";
        }

        return $"Achieve row {rowIndex} (QuestId={questId}, Name={name})";
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        XElement? element = parent.Element(elementName);
        if (element == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // Invariant culture keeps parsing independent of machine locale; NumberStyles.Integer
        // allows surrounding whitespace and a leading sign, while empty or decimal text fails.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private static short ReadRequiredShort(XElement parent, string elementName, string recordContext)
    {
        int value = ReadRequiredInt(parent, elementName, recordContext);
        // Values that parse as int but do not fit a short, such as 40000, are rejected with the
        // record context.
        if (value < short.MinValue || value > short.MaxValue)
        {
            throw new InvalidOperationException($"{recordContext} has out-of-range short value in '{elementName}': '{value}'.");
        }

        return (short)value;
    }

    private sealed class AchievementAssetRecord
    {
        /// <summary>
        /// Kept with each record for messages only; it is not written to the table.
        /// </summary>
        public string RecordContext { get; init; } = string.Empty;
        public short QuestId { get; init; }
        public int Type { get; init; }
        public int BuffId { get; init; }
    }
}
