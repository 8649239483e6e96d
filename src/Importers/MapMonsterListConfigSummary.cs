/*
 * Holds a fixed set of counts, each given once through an init setter. First come figures found in
 * the spawn data: spawn records, expanded mob records, distinct maps and monster types, duplicate
 * spawn keys, and entries whose config map, monster base info or reward template type is missing.
 * Then come Current, Deleted and Inserted row counts for the same six tables.
 */
namespace XmlTool.Importers;

public sealed class MapMonsterListConfigSummary
{
    public int SpawnRecordCount { get; init; }

    public int ExpandedMobRecordCount { get; init; }

    public int DistinctMapCount { get; init; }

    public int DistinctMonsterTypeCount { get; init; }

    public int DuplicateSpawnKeyCount { get; init; }

    public int MissingConfigMapCount { get; init; }

    public int MissingMonsterBaseInfoCount { get; init; }

    public int RewardTemplateTypeCount { get; init; }

    public int MissingRewardTemplateTypeCount { get; init; }

    public int CurrentConfigMobCount { get; init; }

    public int CurrentMobLocationCount { get; init; }

    public int CurrentMobDropRewardCount { get; init; }

    public int CurrentMobExpRewardCount { get; init; }

    public int CurrentItemDropRewardCount { get; init; }

    public int CurrentBitsDropRewardCount { get; init; }

    /// <summary>
    /// The Deleted counts below and the Inserted counts after them follow the Current group table
    /// for table, so a new table needs a property in all three groups.
    /// </summary>
    public int DeletedConfigMobCount { get; init; }

    public int DeletedMobLocationCount { get; init; }

    public int DeletedMobDropRewardCount { get; init; }

    public int DeletedMobExpRewardCount { get; init; }

    public int DeletedItemDropRewardCount { get; init; }

    public int DeletedBitsDropRewardCount { get; init; }

    public int InsertedConfigMobCount { get; init; }

    public int InsertedMobLocationCount { get; init; }

    public int InsertedMobDropRewardCount { get; init; }

    public int InsertedMobExpRewardCount { get; init; }

    public int InsertedItemDropRewardCount { get; init; }

    public int InsertedBitsDropRewardCount { get; init; }
}
