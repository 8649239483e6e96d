/*
 * Reads a Digimon evolution XML file into three flat record lists (evolutions, evolution lines and
 * evolution stages), gives each record a sequential id, and can also count the entries in a second
 * battle evolution XML file. ValidateXml and ImportReplace both go through LoadPackage, which
 * parses and checks everything before any database work, so a malformed file fails before a
 * connection is opened. ImportReplace then works inside one SQL Server transaction. It counts and
 * deletes the existing rows in stage, line, evolution order, inserts new rows in the reverse order
 * with explicit ids, reseeds the identities and commits. The battle evolution file is only counted
 * and is never written to the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers
{
    /// <summary>
    /// Every member is static and no state is kept between calls, so each call parses its files
    /// again from scratch.
    /// </summary>
    public static class DigimonEvolutionAssetImporter
    {
        /// <summary>
        /// Runs the same parsing and checks as ImportReplace but never touches the database. It
        /// reports only the record counts and leaves the deleted and inserted counts of the summary
        /// unset.
        /// </summary>
        public static DigimonEvolutionImportSummary ValidateXml(
            string digimonEvoXmlPath,
            string battleEvoXmlPath)
        {
            EvolutionImportPackage package = LoadPackage(digimonEvoXmlPath, battleEvoXmlPath);

            return new DigimonEvolutionImportSummary
            {
                EvolutionRecordCount = package.Evolutions.Count,
                EvolutionLineRecordCount = package.Lines.Count,
                EvolutionStageRecordCount = package.Stages.Count,
                BattleEvolutionRecordCount = package.BattleEvolutionCount
            };
        }

        /// <summary>
        /// Replaces all rows in the three Asset evolution tables with the parsed records. Either
        /// everything commits or the transaction is rolled back and the original exception is
        /// rethrown.
        /// </summary>
        public static DigimonEvolutionImportSummary ImportReplace(
            string connectionString,
            string digimonEvoXmlPath,
            string battleEvoXmlPath)
        {
            EvolutionImportPackage package = LoadPackage(digimonEvoXmlPath, battleEvoXmlPath);
            // Without this guard, a file whose root holds no Digimon elements would still pass
            // LoadPackage, and the import would empty all three tables and insert nothing.
            if (package.Evolutions.Count == 0)
            {
                throw new InvalidOperationException("DigimonEvo.xml does not contain any Digimon evolution records.");
            }

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // The counts are taken inside the transaction and before the deletes, so
                        // they report exactly the rows that this import removes.
                        int deletedEvolutionStageCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[EvolutionStage];");
                        int deletedEvolutionLineCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[EvolutionLine];");
                        int deletedEvolutionCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[Evolution];");

                        // Stages carry an EvolutionLineId and lines carry an EvolutionId, so rows
                        // are removed from the referencing table first and inserted into it last.
                        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[EvolutionStage];");
                        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[EvolutionLine];");
                        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[Evolution];");

                        // IDENTITY_INSERT lets the generated ids go in as explicit values. SQL
                        // Server allows it ON for only one table per session at a time, so each
                        // table switches it OFF before the next one switches it ON.
                        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Evolution] ON;");
                        // One parameterised command is built and then reused for every row, with
                        // only the parameter values changing per record.
                        using (SqlCommand insertEvolutionCommand = new SqlCommand(@"
INSERT INTO [Asset].[Evolution]
([Id], [Type], [EvolutionRank])
VALUES
(@Id, @Type, @EvolutionRank);", connection, transaction))
                        {
                            AddParameter(insertEvolutionCommand, "@Id");
                            AddParameter(insertEvolutionCommand, "@Type");
                            AddParameter(insertEvolutionCommand, "@EvolutionRank");

                            // Evolution ids run from 1 to N in document order, matching the
                            // EvolutionId values already stored on the line records.
                            foreach (EvolutionRecord evolution in package.Evolutions)
                            {
                                insertEvolutionCommand.Parameters["@Id"].Value = evolution.Id;
                                insertEvolutionCommand.Parameters["@Type"].Value = evolution.Type;
                                insertEvolutionCommand.Parameters["@EvolutionRank"].Value = evolution.EvolutionRank;
                                insertEvolutionCommand.ExecuteNonQuery();
                            }
                        }
                        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Evolution] OFF;");

                        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[EvolutionLine] ON;");
                        using (SqlCommand insertLineCommand = new SqlCommand(@"
INSERT INTO [Asset].[EvolutionLine]
([Id], [EvolutionId], [Type], [SlotLevel], [UnlockLevel], [UnlockQuestId], [UnlockItemSection], [UnlockItemSectionAmount], [RequiredItem], [RequiredAmount])
VALUES
(@Id, @EvolutionId, @Type, @SlotLevel, @UnlockLevel, @UnlockQuestId, @UnlockItemSection, @UnlockItemSectionAmount, @RequiredItem, @RequiredAmount);", connection, transaction))
                        {
                            AddParameter(insertLineCommand, "@Id");
                            AddParameter(insertLineCommand, "@EvolutionId");
                            AddParameter(insertLineCommand, "@Type");
                            AddParameter(insertLineCommand, "@SlotLevel");
                            AddParameter(insertLineCommand, "@UnlockLevel");
                            AddParameter(insertLineCommand, "@UnlockQuestId");
                            AddParameter(insertLineCommand, "@UnlockItemSection");
                            AddParameter(insertLineCommand, "@UnlockItemSectionAmount");
                            AddParameter(insertLineCommand, "@RequiredItem");
                            AddParameter(insertLineCommand, "@RequiredAmount");

                            // Each line's EvolutionId points at an evolution row that was inserted
                            // above in the same transaction.
                            foreach (EvolutionLineRecord line in package.Lines)
                            {
                                insertLineCommand.Parameters["@Id"].Value = line.Id;
                                insertLineCommand.Parameters["@EvolutionId"].Value = line.EvolutionId;
                                insertLineCommand.Parameters["@Type"].Value = line.Type;
                                insertLineCommand.Parameters["@SlotLevel"].Value = line.SlotLevel;
                                insertLineCommand.Parameters["@UnlockLevel"].Value = line.UnlockLevel;
                                insertLineCommand.Parameters["@UnlockQuestId"].Value = line.UnlockQuestId;
                                insertLineCommand.Parameters["@UnlockItemSection"].Value = line.UnlockItemSection;
                                insertLineCommand.Parameters["@UnlockItemSectionAmount"].Value = line.UnlockItemSectionAmount;
                                insertLineCommand.Parameters["@RequiredItem"].Value = line.RequiredItem;
                                insertLineCommand.Parameters["@RequiredAmount"].Value = line.RequiredAmount;
                                insertLineCommand.ExecuteNonQuery();
                            }
                        }
                        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[EvolutionLine] OFF;");

                        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[EvolutionStage] ON;");
                        using (SqlCommand insertStageCommand = new SqlCommand(@"
INSERT INTO [Asset].[EvolutionStage]
([Id], [Type], [Value], [EvolutionLineId])
VALUES
(@Id, @Type, @Value, @EvolutionLineId);", connection, transaction))
                        {
                            AddParameter(insertStageCommand, "@Id");
                            AddParameter(insertStageCommand, "@Type");
                            AddParameter(insertStageCommand, "@Value");
                            AddParameter(insertStageCommand, "@EvolutionLineId");

                            // Each stage's EvolutionLineId points at a line row that was inserted
                            // just above.
                            foreach (EvolutionStageRecord stage in package.Stages)
                            {
                                insertStageCommand.Parameters["@Id"].Value = stage.Id;
                                insertStageCommand.Parameters["@Type"].Value = stage.Type;
                                insertStageCommand.Parameters["@Value"].Value = stage.Value;
                                insertStageCommand.Parameters["@EvolutionLineId"].Value = stage.EvolutionLineId;
                                insertStageCommand.ExecuteNonQuery();
                            }
                        }
                        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[EvolutionStage] OFF;");

                        // Ids run 1..N with no gaps, so reseeding to the count makes the next
                        // generated id N+1, assuming an increment of 1. For example, 3 evolutions
                        // reseed to 3 and the next plain insert gets id 4.
                        ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[Evolution]', RESEED, {package.Evolutions.Count});");
                        ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[EvolutionLine]', RESEED, {package.Lines.Count});");
                        ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[EvolutionStage]', RESEED, {package.Stages.Count});");

                        // The summary is only built after Commit succeeds, so its inserted counts
                        // never describe a rolled-back import.
                        transaction.Commit();

                        return new DigimonEvolutionImportSummary
                        {
                            EvolutionRecordCount = package.Evolutions.Count,
                            EvolutionLineRecordCount = package.Lines.Count,
                            EvolutionStageRecordCount = package.Stages.Count,
                            BattleEvolutionRecordCount = package.BattleEvolutionCount,
                            DeletedEvolutionCount = deletedEvolutionCount,
                            DeletedEvolutionLineCount = deletedEvolutionLineCount,
                            DeletedEvolutionStageCount = deletedEvolutionStageCount,
                            InsertedEvolutionCount = package.Evolutions.Count,
                            InsertedEvolutionLineCount = package.Lines.Count,
                            InsertedEvolutionStageCount = package.Stages.Count
                        };
                    }
                    catch
                    {
                        // This is a best-effort reset of IDENTITY_INSERT on all three tables,
                        // whichever step failed. Rollback follows, and the bare throw keeps the
                        // original exception and its stack.
                        TryDisableIdentityInsert(connection, transaction, "[Asset].[EvolutionStage]");
                        TryDisableIdentityInsert(connection, transaction, "[Asset].[EvolutionLine]");
                        TryDisableIdentityInsert(connection, transaction, "[Asset].[Evolution]");
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the main file into id-linked records and attaches the battle evolution count. It
        /// throws with a row or line description on the first missing or unparsable field, so no
        /// partial package is ever returned.
        /// </summary>
        private static EvolutionImportPackage LoadPackage(string digimonEvoXmlPath, string battleEvoXmlPath)
        {
            if (!File.Exists(digimonEvoXmlPath))
            {
                throw new FileNotFoundException("DigimonEvo.xml not found.", digimonEvoXmlPath);
            }

            XDocument document = XDocument.Load(digimonEvoXmlPath);
            XElement root = document.Root;
            // Only the local name is compared, so a root element in any XML namespace is accepted.
            // Note that the child lookups below use names without a namespace.
            if (root == null || root.Name.LocalName != "DigimonEvolutionTable")
            {
                throw new InvalidOperationException("DigimonEvo.xml root node must be <DigimonEvolutionTable>.");
            }

            List<EvolutionRecord> evolutions = new List<EvolutionRecord>();
            List<EvolutionLineRecord> lines = new List<EvolutionLineRecord>();
            List<EvolutionStageRecord> stages = new List<EvolutionStageRecord>();

            // These counters are shared across the whole file rather than reset per Digimon. If
            // Digimon A has two Evolution elements and B has one, the line ids are 1 and 2 for A
            // and 3 for B.
            int nextEvolutionId = 1;
            int nextLineId = 1;
            int nextStageId = 1;
            // This index is 1-based and counts only Digimon elements, so error messages refer to
            // the Nth Digimon rather than to a position in the file.
            int digimonRowIndex = 0;

            foreach (XElement digimonElement in root.Elements("Digimon"))
            {
                digimonRowIndex++;
                string digimonContext = BuildDigimonContext(digimonElement, digimonRowIndex);
                int digimonId = ReadRequiredInt(digimonElement, "DigimonId", digimonContext);
                int battleEvoType = ReadRequiredInt(digimonElement, "BattleEvoType", digimonContext);

                // An evolution id is used even when the Digimon has no Evolution children, so
                // every Digimon element produces exactly one evolution record.
                int evolutionId = nextEvolutionId++;
                evolutions.Add(new EvolutionRecord
                {
                    Id = evolutionId,
                    Type = digimonId,
                    EvolutionRank = battleEvoType
                });

                // This index restarts at each Digimon and is used only in error messages. The
                // lineId below, taken from the shared counter, is what the database stores.
                int lineIndex = 0;
                foreach (XElement evolutionElement in digimonElement.Elements("Evolution"))
                {
                    lineIndex++;
                    string lineContext = BuildEvolutionLineContext(digimonId, lineIndex, evolutionElement);
                    int lineId = nextLineId++;

                    lines.Add(new EvolutionLineRecord
                    {
                        Id = lineId,
                        EvolutionId = evolutionId,
                        Type = ReadRequiredInt(evolutionElement, "DigimonId", lineContext),
                        SlotLevel = ReadRequiredByte(evolutionElement, "EvoSlot", lineContext),
                        UnlockLevel = ReadRequiredByte(evolutionElement, "OpenLevel", lineContext),
                        UnlockQuestId = ReadRequiredShort(evolutionElement, "OpenQuest", lineContext),
                        UnlockItemSection = ReadRequiredInt(evolutionElement, "OpenItemTypeS", lineContext),
                        UnlockItemSectionAmount = ReadRequiredInt(evolutionElement, "OpenItemNum", lineContext),
                        RequiredItem = ReadRequiredInt(evolutionElement, "UseItem", lineContext),
                        RequiredAmount = ReadRequiredInt(evolutionElement, "UseItemNum", lineContext)
                    });

                    int linkIndex = 0;
                    foreach (XElement linkElement in evolutionElement.Elements("EvolutionLink"))
                    {
                        linkIndex++;
                        // The link context adds a 1-based link number to the line description, so
                        // a failure points to the exact EvolutionLink element.
                        string linkContext = $"{lineContext}, link {linkIndex}";
                        int slot = ReadRequiredInt(linkElement, "Slot", linkContext);
                        int linkType = ReadRequiredInt(linkElement, "Type", linkContext);
                        int linkDigimonId = ReadRequiredInt(linkElement, "DigimonId", linkContext);

                        stages.Add(new EvolutionStageRecord
                        {
                            Id = nextStageId++,
                            EvolutionLineId = lineId,
                            Type = linkDigimonId,
                            Value = EncodeStageValue(linkType, slot)
                        });
                    }
                }
            }

            return new EvolutionImportPackage
            {
                Evolutions = evolutions,
                Lines = lines,
                Stages = stages,
                BattleEvolutionCount = CountBattleEvolutionRecords(battleEvoXmlPath)
            };
        }

        /// <summary>
        /// Unlike the main file, a missing battle file or one with the wrong root gives 0 instead
        /// of an exception, which makes this file optional for both validation and import.
        /// </summary>
        private static int CountBattleEvolutionRecords(string battleEvoXmlPath)
        {
            if (!File.Exists(battleEvoXmlPath))
            {
                return 0;
            }

            XDocument document = XDocument.Load(battleEvoXmlPath);
            XElement root = document.Root;
            if (root == null || root.Name.LocalName != "BattleEvolutionTable")
            {
                return 0;
            }

            return root.Elements("BattleEvolution").Count();
        }

        private static int EncodeStageValue(int linkType, int slot)
        {
            // The link type goes into the high 16 bits and the slot into the low 16 bits. For
            // example, type 2 and slot 3 give 0x20003, which is 131075. Only the slot is masked:
            // slot -1 becomes 0xFFFF and slot 65537 becomes 1, while link type bits above 15 are
            // shifted out.
            return (linkType << 16) | (slot & 0xFFFF);
        }

        private static string BuildDigimonContext(XElement digimonElement, int rowIndex)
        {
            // The raw text is used rather than a parsed number, so the description can still be
            // built when DigimonId is missing ("?") or not a valid integer.
            string digimonId = digimonElement.Element("DigimonId")?.Value?.Trim() ?? "?";
            return $"DigimonEvo row {rowIndex} (DigimonId={digimonId})";
        }

        private static string BuildEvolutionLineContext(int ownerDigimonId, int lineIndex, XElement evolutionElement)
        {
            string lineDigimonId = evolutionElement.Element("DigimonId")?.Value?.Trim() ?? "?";
            string slot = evolutionElement.Element("EvoSlot")?.Value?.Trim() ?? "?";
            // EvoSlot and the target DigimonId are shown raw for the same reason, so a message can
            // be produced for exactly the field that failed to parse.
            return $"DigimonEvo line {lineIndex} (OwnerDigimonId={ownerDigimonId}, DigimonId={lineDigimonId}, EvoSlot={slot})";
        }

        /// <summary>
        /// Looks up the first direct child with this name. NumberStyles.Integer allows surrounding
        /// whitespace and a leading sign but rejects decimals, thousands separators and values
        /// outside the int range, and each of these failures becomes an InvalidOperationException
        /// that includes the record description.
        /// </summary>
        private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
        {
            XElement element = parent.Element(elementName);
            if (element == null)
            {
                throw new InvalidOperationException(recordContext + " is missing required field '" + elementName + "'.");
            }

            int value;
            if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new InvalidOperationException(
                    $"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
            }

            return value;
        }

        private static byte ReadRequiredByte(XElement parent, string elementName, string recordContext)
        {
            // Parses as int first, so non-numbers and range errors get separate messages. For
            // example, 300 parses but is rejected because a byte holds only 0 to 255.
            int value = ReadRequiredInt(parent, elementName, recordContext);
            if (value < byte.MinValue || value > byte.MaxValue)
            {
                throw new InvalidOperationException(
                    $"{recordContext} has out-of-range byte value in '{elementName}': '{value}'.");
            }

            return (byte)value;
        }

        private static short ReadRequiredShort(XElement parent, string elementName, string recordContext)
        {
            // Accepts -32768 to 32767. The cast below is only reached once that range check has
            // passed, so it never wraps.
            int value = ReadRequiredInt(parent, elementName, recordContext);
            if (value < short.MinValue || value > short.MaxValue)
            {
                throw new InvalidOperationException(
                    $"{recordContext} has out-of-range short value in '{elementName}': '{value}'.");
            }

            return (short)value;
        }

        private static int ExecuteScalarInt(
            SqlConnection connection,
            SqlTransaction transaction,
            string sql)
        {
            using (SqlCommand command = new SqlCommand(sql, connection, transaction))
            {
                object value = command.ExecuteScalar();
                // COUNT(*) returns a single int, and this converts the boxed value.
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
        }

        private static void ExecuteNonQuery(
            SqlConnection connection,
            SqlTransaction transaction,
            string sql)
        {
            // Each call builds a fresh command bound to the transaction, because SqlClient
            // requires commands on a connection with an open transaction to be enlisted in it.
            using (SqlCommand command = new SqlCommand(sql, connection, transaction))
            {
                command.ExecuteNonQuery();
            }
        }

        private static void TryDisableIdentityInsert(
            SqlConnection connection,
            SqlTransaction transaction,
            string tableName)
        {
            // Failures here are swallowed so that the rollback in the caller still runs and the
            // caller sees the original exception, not one from this cleanup.
            try
            {
                ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT " + tableName + " OFF;");
            }
            catch
            {
            }
        }

        private static void AddParameter(SqlCommand command, string name)
        {
            // DBNull is only a placeholder until the insert loops assign a value for each row. The
            // parameter type is then inferred from the first value assigned.
            command.Parameters.Add(new SqlParameter(name, DBNull.Value));
        }

        /// <summary>
        /// Holds the parsed result of LoadPackage. The lists are already in insert order, and their
        /// counts equal the highest id in each list.
        /// </summary>
        private sealed class EvolutionImportPackage
        {
            public List<EvolutionRecord> Evolutions { get; init; } = new List<EvolutionRecord>();

            public List<EvolutionLineRecord> Lines { get; init; } = new List<EvolutionLineRecord>();

            public List<EvolutionStageRecord> Stages { get; init; } = new List<EvolutionStageRecord>();

            public int BattleEvolutionCount { get; init; }
        }

        /// <summary>
        /// A single row per Digimon element. Type holds that Digimon's DigimonId and EvolutionRank
        /// holds its BattleEvoType.
        /// </summary>
        private sealed class EvolutionRecord
        {
            public int Id { get; init; }

            public int Type { get; init; }

            public int EvolutionRank { get; init; }
        }

        /// <summary>
        /// A single row per Evolution child. EvolutionId links to the owning EvolutionRecord, and
        /// Type holds the target DigimonId read from the child element.
        /// </summary>
        private sealed class EvolutionLineRecord
        {
            public int Id { get; init; }

            public int EvolutionId { get; init; }

            public int Type { get; init; }

            public byte SlotLevel { get; init; }

            public byte UnlockLevel { get; init; }

            public short UnlockQuestId { get; init; }

            public int UnlockItemSection { get; init; }

            public int UnlockItemSectionAmount { get; init; }

            public int RequiredItem { get; init; }

            public int RequiredAmount { get; init; }
        }

        /// <summary>
        /// A single row per EvolutionLink element. Type holds the linked DigimonId, and Value holds
        /// the link type and slot packed by EncodeStageValue.
        /// </summary>
        private sealed class EvolutionStageRecord
        {
            public int Id { get; init; }

            public int Type { get; init; }

            public int Value { get; init; }

            public int EvolutionLineId { get; init; }
        }
    }
}
