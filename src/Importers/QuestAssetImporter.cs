/*
 * Reads a quest table from an XML file into in-memory row records and can either only report
 * counts or replace seven quest tables in a SQL Server database with those rows. LoadPackage
 * parses and validates the XML into a QuestPackage, giving every row its own 1-based Id and
 * linking child rows to the parent quest's Id. ImportReplace runs the whole replacement in one
 * transaction: it counts the existing rows, deletes them, inserts the new rows with their explicit
 * Ids, reseeds each identity, and commits. If any step throws, it turns off IDENTITY_INSERT where
 * it can and rolls back.
 */
using System.Data;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public static class QuestAssetImporter
{
    /// <summary>
    /// Every table this class writes, with rows that reference other rows listed before the rows
    /// they reference. Only TryDisableIdentityInsert reads it, when it cleans up after a failed
    /// import.
    /// </summary>
    private static readonly string[] IdentityTables =
    {
        "[Asset].[QuestRewardObject]",
        "[Asset].[QuestReward]",
        "[Asset].[QuestSupply]",
        "[Asset].[QuestEvent]",
        "[Asset].[QuestGoal]",
        "[Asset].[QuestCondition]",
        "[Asset].[Quest]"
    };

    /// <summary>
    /// Parses and validates the XML without touching a database. Any invalid row throws, so a
    /// returned summary means the whole file loaded.
    /// </summary>
    public static QuestAssetImportSummary ValidateXml(string questXmlPath)
    {
        QuestPackage package = LoadPackage(questXmlPath);
        return CreateSummary(package);
    }

    /// <summary>
    /// Returns the XML counts plus the current row count of each target table. It only reads, and
    /// it runs no transaction, so each count is taken on its own.
    /// </summary>
    public static QuestAssetImportSummary AssessDatabase(string connectionString, string questXmlPath)
    {
        QuestPackage package = LoadPackage(questXmlPath);

        using SqlConnection connection = new(connectionString);
        connection.Open();

        // The summary's non-destructive with-copy keeps the XML counts from CreateSummary and adds
        // the live table counts.
        return CreateSummary(package) with
        {
            CurrentQuestCount = CountTable(connection, null, "[Asset].[Quest]"),
            CurrentConditionCount = CountTable(connection, null, "[Asset].[QuestCondition]"),
            CurrentGoalCount = CountTable(connection, null, "[Asset].[QuestGoal]"),
            CurrentRewardCount = CountTable(connection, null, "[Asset].[QuestReward]"),
            CurrentRewardObjectCount = CountTable(connection, null, "[Asset].[QuestRewardObject]"),
            CurrentSupplyCount = CountTable(connection, null, "[Asset].[QuestSupply]"),
            CurrentEventCount = CountTable(connection, null, "[Asset].[QuestEvent]"),
        };
    }

    /// <summary>
    /// Replaces all rows of the seven quest tables with the rows parsed from the XML and returns
    /// both the deleted and the inserted counts.
    /// </summary>
    public static QuestAssetImportSummary ImportReplace(string connectionString, string questXmlPath)
    {
        QuestPackage package = LoadPackage(questXmlPath);
        // Parsing happens before any connection is opened, and a file with no Quest elements is
        // rejected here, so an empty file can never wipe the tables.
        if (package.Quests.Count == 0)
        {
            throw new InvalidOperationException("Quest.xml does not contain any quest rows.");
        }

        using SqlConnection connection = new(connectionString);
        connection.Open();

        using SqlTransaction transaction = connection.BeginTransaction();
        // Everything from the counts to the reseeds shares one transaction, so the database either
        // gets the full replacement or keeps its old rows.
        try
        {
            // These counts are read inside the transaction, just before the delete, so they match
            // the rows the delete is about to remove.
            QuestAssetImportSummary currentState = CreateSummary(package) with
            {
                CurrentQuestCount = CountTable(connection, transaction, "[Asset].[Quest]"),
                CurrentConditionCount = CountTable(connection, transaction, "[Asset].[QuestCondition]"),
                CurrentGoalCount = CountTable(connection, transaction, "[Asset].[QuestGoal]"),
                CurrentRewardCount = CountTable(connection, transaction, "[Asset].[QuestReward]"),
                CurrentRewardObjectCount = CountTable(connection, transaction, "[Asset].[QuestRewardObject]"),
                CurrentSupplyCount = CountTable(connection, transaction, "[Asset].[QuestSupply]"),
                CurrentEventCount = CountTable(connection, transaction, "[Asset].[QuestEvent]"),
            };

            // Deletes go child tables first and Quest last. Inserts then run parent first (quests,
            // then the tables that carry QuestId, with reward objects after the rewards they point
            // to), which is the reverse order.
            DeleteExistingRows(connection, transaction);
            InsertQuests(connection, transaction, package.Quests);
            InsertConditions(connection, transaction, package.Conditions);
            InsertGoals(connection, transaction, package.Goals);
            InsertRewards(connection, transaction, package.Rewards);
            InsertRewardObjects(connection, transaction, package.RewardObjects);
            InsertSupplies(connection, transaction, package.Supplies);
            InsertEvents(connection, transaction, package.Events);
            // Each table is reseeded to the number of rows just inserted. Since Ids here run from
            // 1 to that count, identity values generated later continue after the imported Ids
            // instead of colliding with them.
            Reseed(connection, transaction, "[Asset].[Quest]", package.Quests.Count);
            Reseed(connection, transaction, "[Asset].[QuestCondition]", package.Conditions.Count);
            Reseed(connection, transaction, "[Asset].[QuestGoal]", package.Goals.Count);
            Reseed(connection, transaction, "[Asset].[QuestReward]", package.Rewards.Count);
            Reseed(connection, transaction, "[Asset].[QuestRewardObject]", package.RewardObjects.Count);
            Reseed(connection, transaction, "[Asset].[QuestSupply]", package.Supplies.Count);
            Reseed(connection, transaction, "[Asset].[QuestEvent]", package.Events.Count);

            // Nothing becomes visible to other sessions until this commit, and the summary is
            // built only after it succeeds.
            transaction.Commit();

            // Deleted counts are the pre-delete counts taken above. Inserted counts are the
            // package list sizes, because each insert method runs one INSERT per record.
            return currentState with
            {
                DeletedQuestCount = currentState.CurrentQuestCount,
                DeletedConditionCount = currentState.CurrentConditionCount,
                DeletedGoalCount = currentState.CurrentGoalCount,
                DeletedRewardCount = currentState.CurrentRewardCount,
                DeletedRewardObjectCount = currentState.CurrentRewardObjectCount,
                DeletedSupplyCount = currentState.CurrentSupplyCount,
                DeletedEventCount = currentState.CurrentEventCount,
                InsertedQuestCount = package.Quests.Count,
                InsertedConditionCount = package.Conditions.Count,
                InsertedGoalCount = package.Goals.Count,
                InsertedRewardCount = package.Rewards.Count,
                InsertedRewardObjectCount = package.RewardObjects.Count,
                InsertedSupplyCount = package.Supplies.Count,
                InsertedEventCount = package.Events.Count,
            };
        }
        catch
        {
            // A failure can happen while one table still has IDENTITY_INSERT ON, so that setting
            // is cleared before the rollback and the exception is rethrown unchanged.
            TryDisableIdentityInsert(connection, transaction);
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Copies the list sizes of a parsed package into a new summary. The database fields stay at
    /// their defaults until a caller fills them in.
    /// </summary>
    private static QuestAssetImportSummary CreateSummary(QuestPackage package)
    {
        // Only the unsupported-reward count comes from values, not sizes: rewards whose Type is
        // outside 0..2 are counted here but never rejected by LoadPackage. For example, Types 0,
        // 2, 3 and -1 give a count of 2.
        return new QuestAssetImportSummary
        {
            QuestCount = package.Quests.Count,
            ConditionCount = package.Conditions.Count,
            GoalCount = package.Goals.Count,
            RewardCount = package.Rewards.Count,
            RewardObjectCount = package.RewardObjects.Count,
            SupplyCount = package.Supplies.Count,
            EventCount = package.Events.Count,
            UnsupportedRewardTypeCount = package.Rewards.Count(x => x.RewardType is < 0 or > 2),
        };
    }

    /// <summary>
    /// Builds the in-memory package from the XML and throws InvalidOperationException on the first
    /// bad row, so it never returns partial data. Only Quest elements that are direct children of
    /// the QuestTable root are read.
    /// </summary>
    private static QuestPackage LoadPackage(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("Quest.xml not found.", xmlPath);
        }

        XDocument document = XDocument.Load(xmlPath);
        XElement? root = document.Root;
        if (root is null || root.Name.LocalName != "QuestTable")
        {
            throw new InvalidOperationException("Quest.xml root node must be <QuestTable>.");
        }

        QuestPackage package = new();
        // Tracks UniqID values seen so far so that a repeated UniqID anywhere in the file is
        // rejected.
        HashSet<int> seenQuestIds = new();
        // Each table gets its own counter starting at 1. Ids are assigned in document order across
        // all quests, not per quest, so the Ids of each list run 1..Count with no gaps.
        long nextQuestId = 1;
        long nextConditionId = 1;
        long nextGoalId = 1;
        long nextRewardId = 1;
        long nextRewardObjectId = 1;
        long nextSupplyId = 1;
        long nextEventId = 1;
        // A 1-based position among Quest elements, used only in error messages so a bad row can be
        // found even when its UniqID cannot be read.
        int questOrdinal = 0;

        foreach (XElement questElement in root.Elements("Quest"))
        {
            // The context is built before any field is parsed, so it holds the raw UniqID text
            // even when that text is not a valid integer.
            questOrdinal++;
            string recordContext = BuildContext(questElement, questOrdinal);
            // UniqID must be present, parse as an integer and be at least 1. Zero and negative
            // values are rejected below.
            int questUniqId = ReadRequiredInt(questElement, "UniqID", recordContext);
            if (questUniqId <= 0)
            {
                throw new InvalidOperationException($"{recordContext} has invalid UniqID '{questUniqId}'.");
            }

            // HashSet.Add returns false for a value already present, which makes the duplicate
            // check a single call.
            if (!seenQuestIds.Add(questUniqId))
            {
                throw new InvalidOperationException($"{recordContext} has duplicate UniqID '{questUniqId}'.");
            }

            // QuestType must lie in 0..9 inclusive. For example, 9 is accepted and 10 throws.
            int questType = ReadRequiredInt(questElement, "QuestType", recordContext);
            if (questType is < 0 or > 9)
            {
                throw new InvalidOperationException($"{recordContext} has out-of-range QuestType '{questType}'.");
            }

            // Id is the generated row number (1 for the first quest, 2 for the second). QuestId
            // stores the XML UniqID. Child rows link to Id, not to UniqID.
            QuestRecord questRecord = new()
            {
                Id = nextQuestId++,
                QuestId = questUniqId,
                QuestType = questType,
                TargetType = ReadRequiredInt(questElement, "QuestTarget", recordContext),
                TargetValue = ReadRequiredInt(questElement, "QuestTargetValue1", recordContext),
            };
            package.Quests.Add(questRecord);

            // Each child section is optional. A missing section element simply adds no rows, while
            // a present one must have every field each child element requires.
            XElement? applyRequitesElement = questElement.Element("ApplyRequites");
            if (applyRequitesElement is not null)
            {
                foreach (XElement applyRequiteElement in applyRequitesElement.Elements("ApplyRequite"))
                {
                    // The number in the context is the position across the whole file, not within
                    // this quest. If the first quest had 3 ApplyRequite elements, the next quest's
                    // first one is reported as ApplyRequite 4.
                    string supplyContext = $"{recordContext} ApplyRequite {package.Supplies.Count + 1}";
                    // Type is read and thrown away. It must still be present and parse as an
                    // integer, or loading fails.
                    _ = ReadRequiredInt(applyRequiteElement, "Type", supplyContext);
                    package.Supplies.Add(new QuestSupplyRecord
                    {
                        Id = nextSupplyId++,
                        ItemId = ReadRequiredInt(applyRequiteElement, "TypeID", supplyContext),
                        Amount = ReadRequiredInt(applyRequiteElement, "TypeCount", supplyContext),
                        QuestId = questRecord.Id,
                    });
                }
            }

            XElement? preRequiresElement = questElement.Element("PreRequires");
            if (preRequiresElement is not null)
            {
                foreach (XElement preRequireElement in preRequiresElement.Elements("PreRequire"))
                {
                    // Condition fields are stored as read, with no range check.
                    string conditionContext = $"{recordContext} PreRequire {package.Conditions.Count + 1}";
                    package.Conditions.Add(new QuestConditionRecord
                    {
                        Id = nextConditionId++,
                        ConditionType = ReadRequiredInt(preRequireElement, "Type", conditionContext),
                        ConditionId = ReadRequiredInt(preRequireElement, "TypeID", conditionContext),
                        ConditionCount = ReadRequiredInt(preRequireElement, "TypeCount", conditionContext),
                        QuestId = questRecord.Id,
                    });
                }
            }

            XElement? compRequiresElement = questElement.Element("CompRequires");
            if (compRequiresElement is not null)
            {
                foreach (XElement compRequireElement in compRequiresElement.Elements("CompRequire"))
                {
                    string goalContext = $"{recordContext} CompRequire {package.Goals.Count + 1}";
                    int goalType = ReadRequiredInt(compRequireElement, "Type", goalContext);
                    // GoalType must lie in 0..10 inclusive, one wider than the QuestType range.
                    if (goalType is < 0 or > 10)
                    {
                        throw new InvalidOperationException($"{goalContext} has out-of-range GoalType '{goalType}'.");
                    }

                    package.Goals.Add(new QuestGoalRecord
                    {
                        Id = nextGoalId++,
                        GoalType = goalType,
                        GoalId = ReadRequiredInt(compRequireElement, "TypeID", goalContext),
                        GoalAmount = ReadRequiredInt(compRequireElement, "TypeCount", goalContext),
                        CurTypeCount = ReadRequiredInt(compRequireElement, "TargetID", goalContext),
                        SubValue = ReadRequiredInt(compRequireElement, "SubValue1", goalContext),
                        SubValueTwo = ReadRequiredInt(compRequireElement, "SubValue2", goalContext),
                        QuestId = questRecord.Id,
                    });
                }
            }

            XElement? requitesElement = questElement.Element("Requites");
            if (requitesElement is not null)
            {
                foreach (XElement requiteElement in requitesElement.Elements("Requite"))
                {
                    string rewardContext = $"{recordContext} Requite {package.Rewards.Count + 1}";
                    // All three fields are read before the records are built because the reward
                    // object below takes them in an order that depends on Type.
                    int rewardType = ReadRequiredInt(requiteElement, "Type", rewardContext);
                    int rewardTypeId = ReadRequiredInt(requiteElement, "TypeID", rewardContext);
                    int rewardTypeCount = ReadRequiredInt(requiteElement, "TypeCount", rewardContext);

                    // The reward's Id is saved first so the matching reward object can point back
                    // to it, giving exactly one reward object per reward. For Type 0 or 1 the
                    // object's Reward is TypeCount and its Amount is TypeID. For any other Type
                    // they are kept as is. Example: Type 1, TypeID 500, TypeCount 3 gives Reward 3
                    // and Amount 500, while Type 2 with the same numbers gives Reward 500 and
                    // Amount 3.
                    long rewardRecordId = nextRewardId++;
                    package.Rewards.Add(new QuestRewardRecord
                    {
                        Id = rewardRecordId,
                        Reward = ReadRequiredInt(requiteElement, "Method", rewardContext),
                        RewardType = rewardType,
                        QuestId = questRecord.Id,
                    });

                    package.RewardObjects.Add(new QuestRewardObjectRecord
                    {
                        Id = nextRewardObjectId++,
                        Reward = rewardType is 0 or 1 ? rewardTypeCount : rewardTypeId,
                        Amount = rewardType is 0 or 1 ? rewardTypeId : rewardTypeCount,
                        QuestRewardId = rewardRecordId,
                    });
                }
            }

            // Each EventValue holds its integer as its own text instead of in child fields, so it
            // goes straight to ParseInt.
            XElement? eventsElement = questElement.Element("Events");
            if (eventsElement is not null)
            {
                foreach (XElement eventValueElement in eventsElement.Elements("EventValue"))
                {
                    package.Events.Add(new QuestEventRecord
                    {
                        Id = nextEventId++,
                        EventId = ParseInt(eventValueElement, $"{recordContext} EventValue {package.Events.Count + 1}"),
                        QuestId = questRecord.Id,
                    });
                }
            }
        }

        // Reached only when every quest and child row has passed its checks.
        return package;
    }

    /// <summary>
    /// Clears the tables with rows that reference other rows first: reward objects before rewards,
    /// and every QuestId-carrying table before Quest.
    /// </summary>
    private static void DeleteExistingRows(SqlConnection connection, SqlTransaction transaction)
    {
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[QuestRewardObject];");
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[QuestReward];");
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[QuestSupply];");
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[QuestEvent];");
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[QuestGoal];");
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[QuestCondition];");
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[Quest];");
    }

    /// <summary>
    /// Unlike the other insert methods this one has no empty-list check. ImportReplace has already
    /// rejected an empty quest list.
    /// </summary>
    private static void InsertQuests(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<QuestRecord> records)
    {
        // IDENTITY_INSERT lets explicit Id values go into an identity column. SQL Server allows it
        // ON for only one table per session at a time, so every insert method turns it OFF again
        // before the next one turns it on.
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Quest] ON;");
        using (SqlCommand command = new(@"
INSERT INTO [Asset].[Quest]
([Id], [QuestId], [QuestType], [TargetType], [TargetValue])
VALUES
(@Id, @QuestId, @QuestType, @TargetType, @TargetValue);", connection, transaction))
        {
            // Parameters are declared once with fixed SQL types, and only their values change per
            // row, so one command object serves every insert.
            AddBigInt(command, "@Id");
            AddInt(command, "@QuestId");
            AddInt(command, "@QuestType");
            AddInt(command, "@TargetType");
            AddInt(command, "@TargetValue");

            // One round trip per record. Any failing row throws out of the loop, skips the OFF
            // statement below, and leaves cleanup to ImportReplace's catch block.
            foreach (QuestRecord record in records)
            {
                command.Parameters["@Id"].Value = record.Id;
                command.Parameters["@QuestId"].Value = record.QuestId;
                command.Parameters["@QuestType"].Value = record.QuestType;
                command.Parameters["@TargetType"].Value = record.TargetType;
                command.Parameters["@TargetValue"].Value = record.TargetValue;
                command.ExecuteNonQuery();
            }
        }
        // Must run before the next table's IDENTITY_INSERT ON, or that statement would fail while
        // this table still has it on.
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Quest] OFF;");
    }

    /// <summary>
    /// Returns without touching IDENTITY_INSERT when there are no rows. Reseed still runs for this
    /// table, with a count of 0.
    /// </summary>
    private static void InsertConditions(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<QuestConditionRecord> records)
    {
        if (records.Count == 0)
        {
            return;
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestCondition] ON;");
        using (SqlCommand command = new(@"
INSERT INTO [Asset].[QuestCondition]
([Id], [ConditionType], [ConditionId], [ConditionCount], [QuestId])
VALUES
(@Id, @ConditionType, @ConditionId, @ConditionCount, @QuestId);", connection, transaction))
        {
            AddBigInt(command, "@Id");
            AddInt(command, "@ConditionType");
            AddInt(command, "@ConditionId");
            AddInt(command, "@ConditionCount");
            // QuestId is bigint here because it carries the parent quest row's long Id, whereas
            // Quest's own QuestId column holds the int UniqID.
            AddBigInt(command, "@QuestId");

            foreach (QuestConditionRecord record in records)
            {
                command.Parameters["@Id"].Value = record.Id;
                command.Parameters["@ConditionType"].Value = record.ConditionType;
                command.Parameters["@ConditionId"].Value = record.ConditionId;
                command.Parameters["@ConditionCount"].Value = record.ConditionCount;
                command.Parameters["@QuestId"].Value = record.QuestId;
                command.ExecuteNonQuery();
            }
        }
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestCondition] OFF;");
    }

    /// <summary>
    /// Same pattern as the condition insert. An empty list leaves the table empty after the delete.
    /// </summary>
    private static void InsertGoals(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<QuestGoalRecord> records)
    {
        if (records.Count == 0)
        {
            return;
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestGoal] ON;");
        using (SqlCommand command = new(@"
INSERT INTO [Asset].[QuestGoal]
([Id], [GoalType], [GoalId], [GoalAmount], [CurTypeCount], [SubValue], [SubValueTwo], [QuestId])
VALUES
(@Id, @GoalType, @GoalId, @GoalAmount, @CurTypeCount, @SubValue, @SubValueTwo, @QuestId);", connection, transaction))
        {
            AddBigInt(command, "@Id");
            AddInt(command, "@GoalType");
            AddInt(command, "@GoalId");
            AddInt(command, "@GoalAmount");
            AddInt(command, "@CurTypeCount");
            AddInt(command, "@SubValue");
            AddInt(command, "@SubValueTwo");
            AddBigInt(command, "@QuestId");

            foreach (QuestGoalRecord record in records)
            {
                command.Parameters["@Id"].Value = record.Id;
                command.Parameters["@GoalType"].Value = record.GoalType;
                command.Parameters["@GoalId"].Value = record.GoalId;
                command.Parameters["@GoalAmount"].Value = record.GoalAmount;
                command.Parameters["@CurTypeCount"].Value = record.CurTypeCount;
                command.Parameters["@SubValue"].Value = record.SubValue;
                command.Parameters["@SubValueTwo"].Value = record.SubValueTwo;
                command.Parameters["@QuestId"].Value = record.QuestId;
                command.ExecuteNonQuery();
            }
        }
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestGoal] OFF;");
    }

    /// <summary>
    /// Inserts reward rows before their reward objects, whose QuestRewardId values point at these
    /// Ids.
    /// </summary>
    private static void InsertRewards(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<QuestRewardRecord> records)
    {
        if (records.Count == 0)
        {
            return;
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestReward] ON;");
        using (SqlCommand command = new(@"
INSERT INTO [Asset].[QuestReward]
([Id], [Reward], [RewardType], [QuestId])
VALUES
(@Id, @Reward, @RewardType, @QuestId);", connection, transaction))
        {
            AddBigInt(command, "@Id");
            AddInt(command, "@Reward");
            AddInt(command, "@RewardType");
            AddBigInt(command, "@QuestId");

            foreach (QuestRewardRecord record in records)
            {
                command.Parameters["@Id"].Value = record.Id;
                command.Parameters["@Reward"].Value = record.Reward;
                command.Parameters["@RewardType"].Value = record.RewardType;
                command.Parameters["@QuestId"].Value = record.QuestId;
                command.ExecuteNonQuery();
            }
        }
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestReward] OFF;");
    }

    /// <summary>
    /// Runs after InsertRewards so every QuestRewardId already exists when its row arrives.
    /// </summary>
    private static void InsertRewardObjects(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<QuestRewardObjectRecord> records)
    {
        if (records.Count == 0)
        {
            return;
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestRewardObject] ON;");
        using (SqlCommand command = new(@"
INSERT INTO [Asset].[QuestRewardObject]
([Id], [Reward], [Amount], [QuestRewardId])
VALUES
(@Id, @Reward, @Amount, @QuestRewardId);", connection, transaction))
        {
            AddBigInt(command, "@Id");
            AddInt(command, "@Reward");
            AddInt(command, "@Amount");
            AddBigInt(command, "@QuestRewardId");

            foreach (QuestRewardObjectRecord record in records)
            {
                command.Parameters["@Id"].Value = record.Id;
                command.Parameters["@Reward"].Value = record.Reward;
                command.Parameters["@Amount"].Value = record.Amount;
                command.Parameters["@QuestRewardId"].Value = record.QuestRewardId;
                command.ExecuteNonQuery();
            }
        }
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestRewardObject] OFF;");
    }

    /// <summary>
    /// Same pattern as the other child inserts, keyed to quests through QuestId.
    /// </summary>
    private static void InsertSupplies(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<QuestSupplyRecord> records)
    {
        if (records.Count == 0)
        {
            return;
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestSupply] ON;");
        using (SqlCommand command = new(@"
INSERT INTO [Asset].[QuestSupply]
([Id], [ItemId], [Amount], [QuestId])
VALUES
(@Id, @ItemId, @Amount, @QuestId);", connection, transaction))
        {
            AddBigInt(command, "@Id");
            AddInt(command, "@ItemId");
            AddInt(command, "@Amount");
            AddBigInt(command, "@QuestId");

            foreach (QuestSupplyRecord record in records)
            {
                command.Parameters["@Id"].Value = record.Id;
                command.Parameters["@ItemId"].Value = record.ItemId;
                command.Parameters["@Amount"].Value = record.Amount;
                command.Parameters["@QuestId"].Value = record.QuestId;
                command.ExecuteNonQuery();
            }
        }
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestSupply] OFF;");
    }

    /// <summary>
    /// Last insert, one row per EventValue element.
    /// </summary>
    private static void InsertEvents(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<QuestEventRecord> records)
    {
        if (records.Count == 0)
        {
            return;
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestEvent] ON;");
        using (SqlCommand command = new(@"
INSERT INTO [Asset].[QuestEvent]
([Id], [EventId], [QuestId])
VALUES
(@Id, @EventId, @QuestId);", connection, transaction))
        {
            AddBigInt(command, "@Id");
            AddInt(command, "@EventId");
            AddBigInt(command, "@QuestId");

            foreach (QuestEventRecord record in records)
            {
                command.Parameters["@Id"].Value = record.Id;
                command.Parameters["@EventId"].Value = record.EventId;
                command.Parameters["@QuestId"].Value = record.QuestId;
                command.ExecuteNonQuery();
            }
        }
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[QuestEvent] OFF;");
    }

    /// <summary>
    /// Produces a readable label for error messages, such as "Quest row 3 (UniqID=?)" when UniqID
    /// is missing. It adds the trimmed TitleText only when that text is present and not blank.
    /// </summary>
    private static string BuildContext(XElement questElement, int rowIndex)
    {
        string? questUniqId = questElement.Element("UniqID")?.Value?.Trim();
        string? questTitle = questElement.Element("TitleText")?.Value?.Trim();
        return string.IsNullOrWhiteSpace(questTitle)
            ? $"Quest row {rowIndex} (UniqID={questUniqId ?? "?"})"
            : $"Quest row {rowIndex} (UniqID={questUniqId ?? "?"}, Title={questTitle})";
    }

    /// <summary>
    /// A missing child element and an unparsable one both throw. The messages differ so the XML can
    /// be fixed, for example "... is missing required field 'TypeID'.".
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        XElement? element = parent.Element(elementName);
        if (element is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        return ParseInt(element, $"{recordContext} field '{elementName}'");
    }

    /// <summary>
    /// Parses with NumberStyles.Integer under the invariant culture, so surrounding whitespace and
    /// a leading sign are accepted. For example, " -5 " gives -5, while "1,000", "2.0" or an empty
    /// element throw.
    /// </summary>
    private static int ParseInt(XElement element, string recordContext)
    {
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value: '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// The table name is placed directly into the SQL text, and every caller passes one of the
    /// fixed bracketed names written in this class. The transaction may be null, as it is for
    /// AssessDatabase.
    /// </summary>
    private static int CountTable(SqlConnection connection, SqlTransaction? transaction, string tableName)
    {
        using SqlCommand command = new($"SELECT COUNT(*) FROM {tableName};", connection, transaction);
        object? value = command.ExecuteScalar();
        // COUNT(*) returns an int, so this conversion only unboxes the single scalar.
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Every statement goes through the caller's transaction, which SqlClient needs for any command
    /// on a connection that has an open transaction.
    /// </summary>
    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using SqlCommand command = new(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// DBCC CHECKIDENT with RESEED sets the table's current identity value to the given count.
    /// </summary>
    private static void Reseed(SqlConnection connection, SqlTransaction transaction, string tableName, int count)
    {
        ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'{tableName}', RESEED, {count});");
    }

    /// <summary>
    /// Adds a typed parameter with no value yet. The insert loops set the value for each row.
    /// </summary>
    private static void AddInt(SqlCommand command, string name)
    {
        command.Parameters.Add(name, SqlDbType.Int);
    }

    /// <summary>
    /// Used for Id and for the foreign-key columns that hold long row Ids.
    /// </summary>
    private static void AddBigInt(SqlCommand command, string name)
    {
        command.Parameters.Add(name, SqlDbType.BigInt);
    }

    /// <summary>
    /// Turns IDENTITY_INSERT off for every listed table, one at a time, so one failing statement
    /// does not stop the attempts on the others.
    /// </summary>
    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction)
    {
        foreach (string tableName in IdentityTables)
        {
            try
            {
                // Errors are ignored here so the original exception from ImportReplace is the one
                // that reaches the caller after the rollback.
                ExecuteNonQuery(connection, transaction, $"SET IDENTITY_INSERT {tableName} OFF;");
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Holds the parsed rows for one XML file, one list per target table, in the order LoadPackage
    /// assigned their Ids.
    /// </summary>
    private sealed class QuestPackage
    {
        public List<QuestRecord> Quests { get; } = new();

        public List<QuestConditionRecord> Conditions { get; } = new();

        public List<QuestGoalRecord> Goals { get; } = new();

        public List<QuestRewardRecord> Rewards { get; } = new();

        public List<QuestRewardObjectRecord> RewardObjects { get; } = new();

        public List<QuestSupplyRecord> Supplies { get; } = new();

        public List<QuestEventRecord> Events { get; } = new();
    }

    /// <summary>
    /// One Quest table row: Id is the generated row number, and QuestId is the UniqID from the XML.
    /// </summary>
    private sealed class QuestRecord
    {
        public long Id { get; init; }

        public int QuestId { get; init; }

        public int QuestType { get; init; }

        public int TargetType { get; init; }

        public int TargetValue { get; init; }
    }

    /// <summary>
    /// A condition row from a PreRequire element, linked through QuestId to the parent quest's
    /// generated Id.
    /// </summary>
    private sealed class QuestConditionRecord
    {
        public long Id { get; init; }

        public int ConditionType { get; init; }

        public int ConditionId { get; init; }

        public int ConditionCount { get; init; }

        public long QuestId { get; init; }
    }

    /// <summary>
    /// A goal row from a CompRequire element. Its fields are filled from TypeID, TypeCount,
    /// TargetID, SubValue1 and SubValue2.
    /// </summary>
    private sealed class QuestGoalRecord
    {
        public long Id { get; init; }

        public int GoalType { get; init; }

        public int GoalId { get; init; }

        public int GoalAmount { get; init; }

        public int CurTypeCount { get; init; }

        public int SubValue { get; init; }

        public int SubValueTwo { get; init; }

        public long QuestId { get; init; }
    }

    /// <summary>
    /// A reward row from a Requite element. Reward holds the Method field, and its Id is referenced
    /// by exactly one reward object.
    /// </summary>
    private sealed class QuestRewardRecord
    {
        public long Id { get; init; }

        public int Reward { get; init; }

        public int RewardType { get; init; }

        public long QuestId { get; init; }
    }

    /// <summary>
    /// The reward object paired with one reward. Reward and Amount carry TypeID and TypeCount, in
    /// an order that depends on the reward's Type.
    /// </summary>
    private sealed class QuestRewardObjectRecord
    {
        public long Id { get; init; }

        public int Reward { get; init; }

        public int Amount { get; init; }

        public long QuestRewardId { get; init; }
    }

    /// <summary>
    /// A supply row from an ApplyRequite element, filled from TypeID and TypeCount.
    /// </summary>
    private sealed class QuestSupplyRecord
    {
        public long Id { get; init; }

        public int ItemId { get; init; }

        public int Amount { get; init; }

        public long QuestId { get; init; }
    }

    /// <summary>
    /// An event row holding the integer text of one EventValue element.
    /// </summary>
    private sealed class QuestEventRecord
    {
        public long Id { get; init; }

        public int EventId { get; init; }

        public long QuestId { get; init; }
    }
}
