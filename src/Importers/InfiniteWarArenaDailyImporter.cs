/*
 * Reads a weekly arena reward table from XML, groups its rows by weekday, and either counts them
 * or replaces the contents of two SQL tables with them. Both public methods start with
 * LoadPackage, which validates each row and gives day groups and kept reward items sequential ids.
 * ValidateXml adds element counts from four other XML files and touches no database. ImportReplace
 * runs in one transaction: it counts and deletes existing rows, inserts groups and then rewards
 * with explicit ids, reseeds both identities, and commits. Each reward row's RewardId holds the id
 * that LoadPackage gave to its group.
 */
using System.Data;
using System.Globalization;
using Microsoft.Data.SqlClient;
using System.Xml.Linq;

namespace XmlTool.Importers;

/// <summary>
/// ValidateXml fills the parsed and client-only counts. ImportReplace fills the parsed, deleted and
/// inserted counts and leaves the client-only counts at zero.
/// </summary>
public sealed class InfiniteWarArenaDailyImportSummary
{
    public int DayGroupCount { get; init; }
    public int ThresholdRowCount { get; init; }
    public int RewardItemCount { get; init; }
    public int ClientOnlyStageCount { get; init; }
    public int ClientOnlySummonCount { get; init; }
    public int ClientOnlyRankRewardCount { get; init; }
    public int ClientOnlyAwardNpcCount { get; init; }

    public int DeletedGroupCount { get; init; }
    public int DeletedRewardCount { get; init; }
    public int InsertedGroupCount { get; init; }
    public int InsertedRewardCount { get; init; }
    /// <summary>
    /// The properties from here on are read-only aliases that return the init values above under
    /// longer names.
    /// </summary>
    public int DailyRewardGroupCount => DayGroupCount;
    public int DailyRewardItemCount => RewardItemCount;
    public int StageInfoRecordCount => ClientOnlyStageCount;
    public int SummonMonsterRecordCount => ClientOnlySummonCount;
    public int RankRewardRecordCount => ClientOnlyRankRewardCount;
    public int AwardNpcRecordCount => ClientOnlyAwardNpcCount;
    public int DeletedDailyRewardGroupCount => DeletedGroupCount;
    public int DeletedDailyRewardItemCount => DeletedRewardCount;
    public int InsertedDailyRewardGroupCount => InsertedGroupCount;
    public int InsertedDailyRewardItemCount => InsertedRewardCount;
}

public static class InfiniteWarArenaDailyImporter
{
    /// <summary>
    /// The daily reward file gets the same full parsing and the same exceptions as in an import.
    /// Each of the other four files is only counted: a missing file counts as 0, and a wrong root
    /// element throws.
    /// </summary>
    public static InfiniteWarArenaDailyImportSummary ValidateXml(
        string dailyRewardXmlPath,
        string stageInfoXmlPath,
        string summonMonsterXmlPath,
        string rankRewardXmlPath,
        string awardNpcXmlPath)
    {
        var package = LoadPackage(dailyRewardXmlPath);
        return new InfiniteWarArenaDailyImportSummary
        {
            DayGroupCount = package.DayGroups.Count,
            ThresholdRowCount = package.ThresholdRowCount,
            RewardItemCount = package.RewardItems.Count,
            ClientOnlyStageCount = CountElements(stageInfoXmlPath, "StageInfoTable", "StageInfo"),
            ClientOnlySummonCount = CountElements(summonMonsterXmlPath, "SummonMonsterTable", "SummonMonster"),
            ClientOnlyRankRewardCount = CountElements(rankRewardXmlPath, "RankRewardTable", "RankReward"),
            ClientOnlyAwardNpcCount = CountElements(awardNpcXmlPath, "AwardNpcTable", "AwardNpc")
        };
    }

    /// <summary>
    /// Throws before opening a connection if parsing yields no day group or no kept reward item.
    /// For example, a file whose every RewardItem has Count 0 has groups but zero rewards, so it is
    /// rejected.
    /// </summary>
    public static InfiniteWarArenaDailyImportSummary ImportReplace(string connectionString, string dailyRewardXmlPath)
    {
        var package = LoadPackage(dailyRewardXmlPath);
        if (package.DayGroups.Count == 0 || package.RewardItems.Count == 0)
        {
            throw new InvalidOperationException("DailyReward.xml does not contain any arena daily reward rows.");
        }

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        using var transaction = connection.BeginTransaction();
        try
        {
            // These counts are read inside the transaction, before the deletes, so the summary can
            // report how many rows were removed.
            var existingRewardCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[ArenaDailyItemReward];");
            var existingGroupCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[ArenaDailyItemRewards];");

            // Reward rows are cleared before the group rows they point to through RewardId.
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[ArenaDailyItemReward];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[ArenaDailyItemRewards];");

            InsertGroups(connection, transaction, package.DayGroups);
            InsertRewards(connection, transaction, package.RewardItems);

            // LoadPackage numbers ids 1..N with no gaps, so reseeding to N means, with an
            // increment of 1, that the next generated id is N+1. With 7 groups, for example, the
            // next one is 8.
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[ArenaDailyItemRewards]', RESEED, {package.DayGroups.Count});");
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[ArenaDailyItemReward]', RESEED, {package.RewardItems.Count});");

            transaction.Commit();

            return new InfiniteWarArenaDailyImportSummary
            {
                DayGroupCount = package.DayGroups.Count,
                ThresholdRowCount = package.ThresholdRowCount,
                RewardItemCount = package.RewardItems.Count,
                DeletedGroupCount = existingGroupCount,
                DeletedRewardCount = existingRewardCount,
                InsertedGroupCount = package.DayGroups.Count,
                InsertedRewardCount = package.RewardItems.Count
            };
        }
        catch
        {
            // IDENTITY_INSERT is a session setting, not part of the transaction, so it is switched
            // off for both tables before the rollback. Each attempt swallows its own error so that
            // the rollback and the rethrow are still reached.
            TryDisableIdentityInsert(connection, transaction, "[Asset].[ArenaDailyItemRewards]");
            TryDisableIdentityInsert(connection, transaction, "[Asset].[ArenaDailyItemReward]");
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Requires that the file exists and that its root is DailyRewardTable. Every DailyReward
    /// element becomes one threshold row, and rows with the same RewardDay share one group.
    /// </summary>
    private static ArenaDailyPackage LoadPackage(string dailyRewardXmlPath)
    {
        if (!File.Exists(dailyRewardXmlPath))
        {
            throw new FileNotFoundException("DailyReward.xml not found.", dailyRewardXmlPath);
        }

        var document = XDocument.Load(dailyRewardXmlPath);
        var root = document.Root;
        if (root == null || root.Name.LocalName != "DailyRewardTable")
        {
            throw new InvalidOperationException("DailyReward.xml root node must be <DailyRewardTable>.");
        }

        var groupsByDay = new Dictionary<int, ArenaDailyGroupRecord>();
        var rewardItems = new List<ArenaDailyRewardRecord>();

        var thresholdRows = 0;
        // This counter advances only for kept items, so reward ids stay contiguous even when zero
        // items are skipped.
        var nextRewardId = 1;

        foreach (var dailyReward in root.Elements("DailyReward"))
        {
            // Any invalid row throws before the counter below is incremented, so this is the
            // 1-based position of the DailyReward element.
            var recordContext = $"DailyReward row {thresholdRows + 1}";
            var rewardDay = ReadRequiredInt(dailyReward, "RewardDay", recordContext);
            var needPoint = ReadRequiredInt(dailyReward, "NeedPoint", recordContext);
            // NeedItemCode must be present and must parse as an integer, but its value is
            // discarded.
            _ = ReadRequiredInt(dailyReward, "NeedItemCode", recordContext);

            // Values 0..6 map directly onto DayOfWeek, where 0 is Sunday.
            if (rewardDay is < 0 or > 6)
            {
                throw new InvalidOperationException($"{recordContext} has invalid RewardDay '{rewardDay}'. Expected 0..6 to match DayOfWeek.");
            }

            // NeedPoint is stored as a byte, so it must be between 0 and 255. For example, 300 is
            // rejected here and never wraps to 44 in the cast below.
            if (needPoint is < byte.MinValue or > byte.MaxValue)
            {
                throw new InvalidOperationException($"{recordContext} has out-of-range byte value in 'NeedPoint': '{needPoint}'.");
            }

            // A group's id is the dictionary size when its day is first seen, so ids follow file
            // order rather than weekday order. If the rows list day 3 and then day 1, day 3 gets
            // Id 1 and day 1 gets Id 2.
            if (!groupsByDay.TryGetValue(rewardDay, out var group))
            {
                group = new ArenaDailyGroupRecord
                {
                    Id = groupsByDay.Count + 1,
                    WeekDay = (DayOfWeek)rewardDay
                };
                groupsByDay.Add(rewardDay, group);
            }

            var rewardItemsElement = dailyReward.Element("RewardItems");
            if (rewardItemsElement == null)
            {
                throw new InvalidOperationException($"{recordContext} is missing the <RewardItems> node.");
            }

            // This counts a row even if none of its items are kept.
            thresholdRows++;

            foreach (var rewardItem in rewardItemsElement.Elements("RewardItem"))
            {
                // Items are numbered by how many have been kept across the whole file so far, so
                // skipped items do not advance the number.
                var itemContext = $"{recordContext} reward item {rewardItems.Count + 1}";
                var itemCode = ReadRequiredInt(rewardItem, "ItemCode", itemContext);
                var count = ReadRequiredInt(rewardItem, "Count", itemContext);
                // An item whose ItemCode or Count is 0 is dropped without an error. Negative
                // values are kept.
                if (itemCode == 0 || count == 0)
                {
                    continue;
                }

                rewardItems.Add(new ArenaDailyRewardRecord
                {
                    Id = nextRewardId++,
                    ItemId = itemCode,
                    Amount = count,
                    RequiredCoins = (byte)needPoint,
                    RewardId = group.Id
                });
            }
        }

        // Groups are sorted by weekday 0..6 before being returned, so in the example above day 1
        // (Id 2) comes before day 3 (Id 1).
        return new ArenaDailyPackage(groupsByDay.Values.OrderBy(x => (int)x.WeekDay).ToList(), rewardItems, thresholdRows);
    }

    /// <summary>
    /// A missing file returns 0. A wrong root throws with the file name. Only direct children with
    /// the given name are counted.
    /// </summary>
    private static int CountElements(string xmlPath, string expectedRootName, string elementName)
    {
        if (!File.Exists(xmlPath))
        {
            return 0;
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root == null || root.Name.LocalName != expectedRootName)
        {
            throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} root node must be <{expectedRootName}>.");
        }

        return root.Elements(elementName).Count();
    }

    /// <summary>
    /// SQL Server allows IDENTITY_INSERT on only one table per session at a time. That is why it is
    /// turned off at the end here before InsertRewards turns it on for the other table. One
    /// parameterized command is reused for every row.
    /// </summary>
    private static void InsertGroups(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<ArenaDailyGroupRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ArenaDailyItemRewards] ON;");
        using var command = new SqlCommand(
            @"
INSERT INTO [Asset].[ArenaDailyItemRewards]
([Id], [WeekDay])
VALUES
(@Id, @WeekDay);",
            connection,
            transaction);

        AddParameter(command, "@Id");
        AddParameter(command, "@WeekDay");

        foreach (var record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            // The weekday is written as its integer value 0..6.
            command.Parameters["@WeekDay"].Value = (int)record.WeekDay;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ArenaDailyItemRewards] OFF;");
    }

    /// <summary>
    /// Uses the same pattern as InsertGroups. The explicit Id and RewardId values come straight
    /// from LoadPackage, so reward rows match the group ids inserted just before.
    /// </summary>
    private static void InsertRewards(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<ArenaDailyRewardRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ArenaDailyItemReward] ON;");
        using var command = new SqlCommand(
            @"
INSERT INTO [Asset].[ArenaDailyItemReward]
([Id], [ItemId], [Amount], [RequiredCoins], [RewardId])
VALUES
(@Id, @ItemId, @Amount, @RequiredCoins, @RewardId);",
            connection,
            transaction);

        AddParameter(command, "@Id");
        AddParameter(command, "@ItemId");
        AddParameter(command, "@Amount");
        AddParameter(command, "@RequiredCoins");
        AddParameter(command, "@RewardId");

        foreach (var record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@ItemId"].Value = record.ItemId;
            command.Parameters["@Amount"].Value = record.Amount;
            // RequiredCoins is already limited to 0..255 by the NeedPoint check in LoadPackage.
            command.Parameters["@RequiredCoins"].Value = record.RequiredCoins;
            command.Parameters["@RewardId"].Value = record.RewardId;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ArenaDailyItemReward] OFF;");
    }

    /// <summary>
    /// Throws with the record context if the element is missing, if its text is not an integer, or
    /// if the value is outside the int range. Parsing uses the invariant culture and allows
    /// surrounding whitespace and a leading sign.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var elementValue = parent.Element(elementName);
        if (elementValue == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        if (!int.TryParse(elementValue.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{elementValue.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Converts the first column of the first row. Here it is used only for COUNT(*) queries.
    /// </summary>
    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        var value = command.ExecuteScalar();
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Each parameter starts as DBNull with no declared type, and its type is inferred from the
    /// value assigned for each row.
    /// </summary>
    private static void AddParameter(SqlCommand command, string name)
    {
        command.Parameters.Add(new SqlParameter(name, DBNull.Value));
    }

    /// <summary>
    /// Swallows any error so that cleanup during a failure cannot hide the original exception.
    /// </summary>
    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction, string tableName)
    {
        try
        {
            ExecuteNonQuery(connection, transaction, $"SET IDENTITY_INSERT {tableName} OFF;");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Holds the sorted day groups, the kept reward items and the number of DailyReward rows read.
    /// </summary>
    private sealed record ArenaDailyPackage(
        IReadOnlyList<ArenaDailyGroupRecord> DayGroups,
        IReadOnlyList<ArenaDailyRewardRecord> RewardItems,
        int ThresholdRowCount);

    /// <summary>
    /// Id is assigned in the order each day is first seen, not in weekday order.
    /// </summary>
    private sealed class ArenaDailyGroupRecord
    {
        public int Id { get; init; }
        public DayOfWeek WeekDay { get; init; }
    }

    /// <summary>
    /// RewardId holds the owning group's Id, and RequiredCoins is the row's NeedPoint.
    /// </summary>
    private sealed class ArenaDailyRewardRecord
    {
        public int Id { get; init; }
        public int ItemId { get; init; }
        public int Amount { get; init; }
        public byte RequiredCoins { get; init; }
        public int RewardId { get; init; }
    }
}
