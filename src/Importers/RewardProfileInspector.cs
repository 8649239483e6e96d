/*
 * Validates a reward XML file and summarises it, optionally checking its item codes against a SQL
 * Server item table. LoadPackage parses and checks every ServerGroup and Reward row into a
 * RewardPackage, throwing InvalidOperationException at the first bad row. ValidateXml passes that
 * package straight to BuildSummary. AssessDatabase also reads the item IDs from the database and
 * passes BuildSummary the count of item codes with no match. BuildSummary reads only the package
 * and computes every count in memory.
 */
using Microsoft.Data.SqlClient;
using System.Globalization;
using System.Xml.Linq;

namespace XmlTool.Importers;

/// <summary>
/// Read-only result of one inspection; string members default to empty rather than null.
/// </summary>
public sealed class RewardProfileSummary
{
    public int ServerGroupCount { get; init; }
    public string ServerIndexes { get; init; } = string.Empty;
    public int RewardCount { get; init; }
    public int DistinctRewardIdCount { get; init; }
    /// <summary>
    /// Counts extra copies only: an ID appearing three times on the same server adds 2, while the
    /// same ID on two different servers adds nothing.
    /// </summary>
    public int DuplicateRewardIdWithinServerCount { get; init; }
    public int DistinctItemCodeCount { get; init; }
    /// <summary>
    /// Stays 0 when the summary comes from ValidateXml, because no database is consulted.
    /// </summary>
    public int MissingItemInfoCount { get; init; }
    public string DateRange { get; init; } = string.Empty;
    public int ActiveRewardCount { get; init; }
    public int FutureRewardCount { get; init; }
    public int ExpiredRewardCount { get; init; }
    public ushort MinRewardId { get; init; }
    public ushort MaxRewardId { get; init; }
}

public static class RewardProfileInspector
{
    private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Checks the file and summarises it without any database access.
    /// </summary>
    public static RewardProfileSummary ValidateXml(string rewardXmlPath)
    {
        var package = LoadPackage(rewardXmlPath);
        return BuildSummary(package, missingItemInfoCount: 0);
    }

    /// <summary>
    /// The XML is parsed before the connection opens, so a malformed file fails without contacting
    /// the server.
    /// </summary>
    public static RewardProfileSummary AssessDatabase(string connectionString, string rewardXmlPath)
    {
        var package = LoadPackage(rewardXmlPath);
        using var connection = new SqlConnection(connectionString);
        connection.Open();

        var itemIds = ReadItemIds(connection);
        // Each item code counts once, so ten rewards sharing one unknown code add 1, not 10.
        var missingItemInfoCount = package.Rewards
            .Select(x => x.ItemCode)
            .Distinct()
            .Count(itemId => !itemIds.Contains(itemId));

        return BuildSummary(package, missingItemInfoCount);
    }

    /// <summary>
    /// Rewards come from LoadPackage, which rejects files or groups with no rows, so the Min and
    /// Max calls here run on a non-empty list.
    /// </summary>
    private static RewardProfileSummary BuildSummary(RewardPackage package, int missingItemInfoCount)
    {
        // Parsed dates carry no time zone and are compared against the local clock taken once, so
        // all three date counts use the same instant.
        var now = DateTime.Now;
        var minRewardId = package.Rewards.Count == 0 ? (ushort)0 : package.Rewards.Min(x => x.Id);
        var maxRewardId = package.Rewards.Count == 0 ? (ushort)0 : package.Rewards.Max(x => x.Id);
        var minStartDate = package.Rewards.Min(x => x.StartDate);
        // The range pairs the earliest start with the latest expiry, which may come from two
        // different rewards.
        var maxExpiryDate = package.Rewards.Max(x => x.ExpiryDate);

        return new RewardProfileSummary
        {
            ServerGroupCount = package.ServerIndexes.Count,
            RewardCount = package.Rewards.Count,
            DistinctRewardIdCount = package.Rewards.Select(x => x.Id).Distinct().Count(),
            DuplicateRewardIdWithinServerCount = package.Rewards
                .GroupBy(x => new { x.ServerIndex, x.Id })
                .Where(group => group.Count() > 1)
                .Sum(group => group.Count() - 1),
            DistinctItemCodeCount = package.Rewards.Select(x => x.ItemCode).Distinct().Count(),
            MissingItemInfoCount = missingItemInfoCount,
            ActiveRewardCount = package.Rewards.Count(x => x.StartDate <= now && x.ExpiryDate >= now),
            FutureRewardCount = package.Rewards.Count(x => x.StartDate > now),
            ExpiredRewardCount = package.Rewards.Count(x => x.ExpiryDate < now),
            MinRewardId = minRewardId,
            MaxRewardId = maxRewardId,
            ServerIndexes = string.Join(", ", package.ServerIndexes.OrderBy(x => x)),
            DateRange = $"{minStartDate:yyyy-MM-dd HH:mm:ss} to {maxExpiryDate:yyyy-MM-dd HH:mm:ss}"
        };
    }

    /// <summary>
    /// Rejects the whole file at the first problem; the message names the 1-based ServerGroup row
    /// and Reward row.
    /// </summary>
    private static RewardPackage LoadPackage(string rewardXmlPath)
    {
        if (!File.Exists(rewardXmlPath))
            throw new FileNotFoundException("Reward.xml not found.", rewardXmlPath);

        var document = XDocument.Load(rewardXmlPath);
        var root = document.Root ?? throw new InvalidOperationException("Reward.xml is missing a root node.");
        // Only the local name is compared, so a namespaced RewardTable root is accepted.
        if (root.Name.LocalName != "RewardTable")
            throw new InvalidOperationException("Reward.xml root node must be <RewardTable>.");

        var serverIndexes = new List<int>();
        var rewards = new List<RewardRecord>();
        var serverGroupIndex = 0;

        foreach (var serverGroupElement in root.Elements("ServerGroup"))
        {
            serverGroupIndex++;
            var serverGroupContext = $"ServerGroup row {serverGroupIndex}";
            // Must parse as an integer and be at least 1.
            var serverIndex = ReadRequiredInt(serverGroupElement, "ServerIndex", serverGroupContext);
            if (serverIndex <= 0)
                throw new InvalidOperationException($"{serverGroupContext} has invalid ServerIndex value: '{serverIndex}'.");

            var rewardsElement = serverGroupElement.Element("Rewards")
                ?? throw new InvalidOperationException($"{serverGroupContext} is missing required <Rewards> node.");

            var rewardIndex = 0;
            foreach (var rewardElement in rewardsElement.Elements("Reward"))
            {
                rewardIndex++;
                var rewardContext = $"{serverGroupContext} Reward row {rewardIndex}";
                // Only the first item slot is read; an ID above the ushort range fails parsing.
                var id = ReadRequiredUShort(rewardElement, "ID", rewardContext);
                var startDate = ReadRequiredDate(rewardElement, "StartDate", rewardContext);
                var expDate = ReadRequiredDate(rewardElement, "ExpDate", rewardContext);
                var itemCode1 = ReadRequiredUInt(rewardElement, "ItemCode1", rewardContext);
                // ItemCount1 is checked for zero but not stored in the record.
                var itemCount1 = ReadRequiredUShort(rewardElement, "ItemCount1", rewardContext);
                // Comment must be present but its text is not used.
                _ = ReadRequiredString(rewardElement, "Comment", rewardContext);

                if (expDate < startDate)
                    throw new InvalidOperationException($"{rewardContext} has ExpDate earlier than StartDate.");
                if (itemCode1 == 0)
                    throw new InvalidOperationException($"{rewardContext} has invalid ItemCode1 value: '0'.");
                if (itemCount1 == 0)
                    throw new InvalidOperationException($"{rewardContext} has invalid ItemCount1 value: '0'.");

                rewards.Add(new RewardRecord(serverIndex, id, startDate, expDate, itemCode1));
            }

            if (rewardIndex == 0)
                throw new InvalidOperationException($"{serverGroupContext} does not contain any <Reward> rows.");

            // The index is added only after all of its rewards parsed, and duplicates are not
            // removed.
            serverIndexes.Add(serverIndex);
        }

        if (serverIndexes.Count == 0)
            throw new InvalidOperationException("Reward.xml does not contain any <ServerGroup> rows.");

        return new RewardPackage(serverIndexes, rewards);
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 7 " parses
        // while "-3" parses and is then rejected by the caller's check.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        return value;
    }

    private static uint ReadRequiredUInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        // A leading minus sign fails here because the value cannot fit an unsigned type.
        if (!uint.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            throw new InvalidOperationException($"{recordContext} has invalid unsigned integer value in '{elementName}': '{element.Value}'.");
        return value;
    }

    private static ushort ReadRequiredUShort(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        // Values above 65535 or below zero fail and raise the error below.
        if (!ushort.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            throw new InvalidOperationException($"{recordContext} has invalid ushort value in '{elementName}': '{element.Value}'.");
        return value;
    }

    private static DateTime ReadRequiredDate(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        // Only the exact DateFormat pattern with a 24-hour clock is accepted; a date without the
        // time part fails.
        if (!DateTime.TryParseExact(element.Value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
            throw new InvalidOperationException($"{recordContext} has invalid date value in '{elementName}': '{element.Value}'. Expected format: {DateFormat}.");
        return value;
    }

    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        // An empty element is accepted and yields an empty string.
        return element.Value;
    }

    /// <summary>
    /// Loads every item ID into a set so each reward lookup in AssessDatabase is a hash check.
    /// </summary>
    private static HashSet<uint> ReadItemIds(SqlConnection connection)
    {
        const string sql = "SELECT [ItemId] FROM [Asset].[ItemInfo];";

        using var command = new SqlCommand(sql, connection);
        using var reader = command.ExecuteReader();
        var itemIds = new HashSet<uint>();
        while (reader.Read())
            itemIds.Add(Convert.ToUInt32(reader.GetValue(0), CultureInfo.InvariantCulture));

        return itemIds;
    }

    private sealed record RewardPackage(List<int> ServerIndexes, List<RewardRecord> Rewards);

    /// <summary>
    /// Holds only the fields BuildSummary needs; item count and comment are validated but not kept.
    /// </summary>
    private sealed record RewardRecord(int ServerIndex, ushort Id, DateTime StartDate, DateTime ExpiryDate, uint ItemCode);
}
