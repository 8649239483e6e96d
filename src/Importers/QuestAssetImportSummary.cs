/*
 * Holds integer counts from a quest asset import in seven groups: quests, conditions, goals,
 * rewards, reward objects, supplies and events. Each group appears as a plain count and again with
 * the Current, Deleted and Inserted prefixes.
 */
namespace XmlTool.Importers;

public sealed record QuestAssetImportSummary
{
    /// <summary>
    /// Every property is init-only and defaults to zero, so any count not set when the record is
    /// created reads 0.
    /// </summary>
    public int QuestCount { get; init; }
    public int ConditionCount { get; init; }
    public int GoalCount { get; init; }
    public int RewardCount { get; init; }
    public int RewardObjectCount { get; init; }
    public int SupplyCount { get; init; }
    public int EventCount { get; init; }
    /// <summary>
    /// This is the only count that has no Current, Deleted or Inserted counterpart.
    /// </summary>
    public int UnsupportedRewardTypeCount { get; init; }
    public int CurrentQuestCount { get; init; }
    public int CurrentConditionCount { get; init; }
    public int CurrentGoalCount { get; init; }
    public int CurrentRewardCount { get; init; }
    public int CurrentRewardObjectCount { get; init; }
    public int CurrentSupplyCount { get; init; }
    public int CurrentEventCount { get; init; }
    public int DeletedQuestCount { get; init; }
    public int DeletedConditionCount { get; init; }
    public int DeletedGoalCount { get; init; }
    public int DeletedRewardCount { get; init; }
    public int DeletedRewardObjectCount { get; init; }
    public int DeletedSupplyCount { get; init; }
    public int DeletedEventCount { get; init; }
    public int InsertedQuestCount { get; init; }
    public int InsertedConditionCount { get; init; }
    public int InsertedGoalCount { get; init; }
    public int InsertedRewardCount { get; init; }
    public int InsertedRewardObjectCount { get; init; }
    public int InsertedSupplyCount { get; init; }
    public int InsertedEventCount { get; init; }
}
