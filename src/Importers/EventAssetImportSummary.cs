/*
 * Carries an event asset import's counts: parsed monthly rows, time-reward groups and records,
 * ignored groups, and rows deleted and inserted per table.
 */
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public sealed class EventAssetImportSummary
{
    public int MonthlyRecordCount { get; init; }
    public int TimeRewardGroupCount { get; init; }
    public int IgnoredTimeRewardGroupCount { get; init; }
    public int TimeRewardRecordCount { get; init; }
    public int DeletedMonthlyCount { get; init; }
    public int InsertedMonthlyCount { get; init; }
    public int DeletedTimeRewardCount { get; init; }
    public int InsertedTimeRewardCount { get; init; }
}
