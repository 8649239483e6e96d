/*
 * Reads Buff elements from an XML file into typed records, checking each field, and either reports
 * how many were found or replaces the whole [Asset].[Buff] table with them in one transaction.
 * Both public methods go through LoadRecords, so a bad record throws before any database
 * connection is opened. The replace path counts and deletes the existing rows, turns on identity
 * insert so it can write Id values 1..N in file order, then turns it off and reseeds the identity
 * to N. On any exception it tries to switch identity insert off, rolls back and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Data.SqlClient;
using System.Xml.Linq;

namespace XmlTool.Importers
{
    /// <summary>
    /// ValidateXml sets only RecordCount, so DeletedCount and InsertedCount stay zero on that path.
    /// </summary>
    public sealed class BuffAssetImportSummary
    {
        public int RecordCount { get; init; }
        public int DeletedCount { get; init; }
        public int InsertedCount { get; init; }
    }

    public static class BuffAssetImporter
    {
        /// <summary>
        /// Parses and checks the whole file without touching the database, and throws on the first
        /// bad record.
        /// </summary>
        public static BuffAssetImportSummary ValidateXml(string xmlPath)
        {
            var records = LoadRecords(xmlPath);
            return new BuffAssetImportSummary
            {
                RecordCount = records.Count
            };
        }

        public static BuffAssetImportSummary ImportReplace(string connectionString, string xmlPath)
        {
            var records = LoadRecords(xmlPath);
            // An empty list is refused before connecting, so a file with no Buff children cannot
            // wipe the existing table.
            if (records.Count == 0)
            {
                throw new InvalidOperationException("Buff.xml does not contain any Buff records.");
            }

            using var connection = new SqlConnection(connectionString);
            connection.Open();
            using var transaction = connection.BeginTransaction();

            try
            {
                // Counted inside the same transaction just before the delete, and reported as
                // DeletedCount.
                int deletedCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[Buff];");
                ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[Buff];");
                // The INSERT supplies explicit [Id] values, which SQL Server rejects for an
                // identity column unless this setting is on.
                ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Buff] ON;");

                using var command = new SqlCommand(
                    @"
INSERT INTO [Asset].[Buff]
([Id], [BuffId], [Name], [DigimonSkillCode], [SkillCode], [MinLevel], [ConditionLevel], [Class], [Type], [LifeType], [TimeType])
VALUES
(@Id, @BuffId, @Name, @DigimonSkillCode, @SkillCode, @MinLevel, @ConditionLevel, @Class, @Type, @LifeType, @TimeType);",
                    connection,
                    transaction);

                // Parameters are created once with DBNull and reused; every loop pass overwrites
                // all eleven values before executing, so nothing carries over from the previous
                // record.
                AddParameter(command, "@Id");
                AddParameter(command, "@BuffId");
                AddParameter(command, "@Name");
                AddParameter(command, "@DigimonSkillCode");
                AddParameter(command, "@SkillCode");
                AddParameter(command, "@MinLevel");
                AddParameter(command, "@ConditionLevel");
                AddParameter(command, "@Class");
                AddParameter(command, "@Type");
                AddParameter(command, "@LifeType");
                AddParameter(command, "@TimeType");

                // Ids are renumbered from 1 in file order: three records get Ids 1, 2 and 3, while
                // BuffId keeps each record's s_dwID value.
                int nextId = 1;
                foreach (var record in records)
                {
                    command.Parameters["@Id"].Value = nextId++;
                    command.Parameters["@BuffId"].Value = record.BuffId;
                    command.Parameters["@Name"].Value = record.Name;
                    command.Parameters["@DigimonSkillCode"].Value = record.DigimonSkillCode;
                    command.Parameters["@SkillCode"].Value = record.SkillCode;
                    command.Parameters["@MinLevel"].Value = record.MinLevel;
                    command.Parameters["@ConditionLevel"].Value = record.ConditionLevel;
                    command.Parameters["@Class"].Value = record.Class;
                    command.Parameters["@Type"].Value = record.Type;
                    command.Parameters["@LifeType"].Value = record.LifeType;
                    command.Parameters["@TimeType"].Value = record.TimeType;
                    command.ExecuteNonQuery();
                }

                ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Buff] OFF;");
                // Sets the identity's current value to the highest Id just written (3 for three
                // records), so later identity-generated rows follow it; the interpolated value is
                // an int count, not file text.
                ExecuteNonQuery(
                    connection,
                    transaction,
                    $"DBCC CHECKIDENT(N'[Asset].[Buff]', RESEED, {records.Count});");

                transaction.Commit();

                return new BuffAssetImportSummary
                {
                    RecordCount = records.Count,
                    DeletedCount = deletedCount,
                    InsertedCount = records.Count
                };
            }
            catch
            {
                // SET IDENTITY_INSERT is a session setting, not transactional data, so it is
                // switched off explicitly before the rollback.
                TryDisableIdentityInsert(connection, transaction);
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Swallows its own failure so that the caller's rollback and rethrow of the original
        /// exception still run.
        /// </summary>
        private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction)
        {
            try
            {
                ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Buff] OFF;");
            }
            catch
            {
                // Ignore best-effort cleanup failures while rolling back.
            }
        }

        private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
        {
            using var command = new SqlCommand(sql, connection, transaction);
            object result = command.ExecuteScalar();
            // Converts the scalar result, here the COUNT(*) value, to int using the invariant
            // culture.
            return Convert.ToInt32(result, CultureInfo.InvariantCulture);
        }

        private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
        {
            using var command = new SqlCommand(sql, connection, transaction);
            command.ExecuteNonQuery();
        }

        private static void AddParameter(SqlCommand command, string name)
        {
            // The DBNull placeholder is replaced before each execution; the parameter's type
            // follows the value assigned later.
            command.Parameters.Add(new SqlParameter(name, DBNull.Value));
        }

        private static List<BuffAssetRecord> LoadRecords(string xmlPath)
        {
            // Fails with the path attached before any parsing is attempted.
            if (!File.Exists(xmlPath))
            {
                throw new FileNotFoundException("Buff.xml not found.", xmlPath);
            }

            var document = XDocument.Load(xmlPath);
            var root = document.Root;
            // Only the root's local name is compared, so a namespaced BuffTable is accepted; only
            // its direct children named Buff are read and other children are skipped.
            if (root == null || root.Name.LocalName != "BuffTable")
            {
                throw new InvalidOperationException("Buff.xml root node must be <BuffTable>.");
            }

            var records = new List<BuffAssetRecord>();
            // 1-based position among Buff elements, used only in error messages.
            int rowIndex = 0;

            foreach (var buffElement in root.Elements("Buff"))
            {
                rowIndex++;
                // Built from the raw text before parsing, so a message still names the row when
                // s_dwID itself is the bad field.
                string recordContext = BuildRecordContext(buffElement, rowIndex);
                records.Add(new BuffAssetRecord
                {
                    BuffId = ReadRequiredInt(buffElement, "s_dwID", recordContext),
                    Name = ReadOptionalString(buffElement, "s_szName", 200),
                    DigimonSkillCode = ReadRequiredInt(buffElement, "s_dwDigimonSkillCode", recordContext),
                    SkillCode = ReadRequiredInt(buffElement, "s_dwSkillCode", recordContext),
                    MinLevel = ReadRequiredInt(buffElement, "s_nMinLv", recordContext),
                    ConditionLevel = ReadRequiredInt(buffElement, "s_nConditionLv", recordContext),
                    Class = ReadRequiredShort(buffElement, "s_nBuffClass", recordContext),
                    Type = ReadRequiredInt(buffElement, "s_nBuffType", recordContext),
                    LifeType = ReadRequiredInt(buffElement, "s_nBuffLifeType", recordContext),
                    TimeType = ReadRequiredInt(buffElement, "s_nBuffTimeType", recordContext)
                });
            }

            return records;
        }

        private static string BuildRecordContext(XElement buffElement, int rowIndex)
        {
            // A missing s_dwID shows as "?", and the name is added only when it is not blank: row
            // 5 with id 101 and no name gives "Buff row 5 (BuffId=101)".
            string buffId = buffElement.Element("s_dwID")?.Value?.Trim() ?? "?";
            string name = buffElement.Element("s_szName")?.Value?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(name))
            {
                return $"Buff row {rowIndex} (BuffId={buffId})";
            }

            return $"Buff row {rowIndex} (BuffId={buffId}, Name={name})";
        }

        /// <summary>
        /// A missing element and an unparseable one throw different messages; NumberStyles.Integer
        /// allows surrounding whitespace and a leading sign, so " -12 " parses to -12, while empty
        /// text fails.
        /// </summary>
        private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
        {
            var element = parent.Element(elementName);
            if (element == null)
            {
                throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
            }

            if (!int.TryParse(
                    element.Value,
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out int value))
            {
                throw new InvalidOperationException(
                    $"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
            }

            return value;
        }

        private static short ReadRequiredShort(XElement parent, string elementName, string recordContext)
        {
            // The range is checked before the cast so that a value such as 40000, above 32767,
            // throws instead of wrapping.
            int rawValue = ReadRequiredInt(parent, elementName, recordContext);
            if (rawValue < short.MinValue || rawValue > short.MaxValue)
            {
                throw new InvalidOperationException(
                    $"{recordContext} has out-of-range short value in '{elementName}': '{rawValue}'.");
            }

            return (short)rawValue;
        }

        private static string ReadOptionalString(XElement parent, string elementName, int maxLength)
        {
            // A missing element becomes empty, and trimming happens before the length check.
            string value = parent.Element(elementName)?.Value?.Trim() ?? string.Empty;
            // A 250-character name keeps only its first 200 characters.
            return value.Length <= maxLength ? value : value[..maxLength];
        }

        /// <summary>
        /// Immutable once built; holds one parsed Buff element, with Class narrowed to short.
        /// </summary>
        private sealed class BuffAssetRecord
        {
            public int BuffId { get; init; }
            public string Name { get; init; } = string.Empty;
            public int DigimonSkillCode { get; init; }
            public int SkillCode { get; init; }
            public int MinLevel { get; init; }
            public int ConditionLevel { get; init; }
            public short Class { get; init; }
            public int Type { get; init; }
            public int LifeType { get; init; }
            public int TimeType { get; init; }
        }
    }
}
