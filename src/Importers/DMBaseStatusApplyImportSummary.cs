/*
 * Carries counts only, each set once through an init setter and read-only afterwards: a total
 * record count and totals deleted and inserted, with each of those three figures also split over
 * tamer base status, tamer level status and digimon level status.
 */
namespace XmlTool.Importers;

public sealed class DMBaseStatusApplyImportSummary
{
    public int RecordCount { get; init; }

    public int TamerBaseStatusRecordCount { get; init; }

    public int TamerLevelStatusRecordCount { get; init; }

    public int DigimonLevelStatusRecordCount { get; init; }

    public int DeletedCount { get; init; }

    public int InsertedCount { get; init; }

    public int DeletedTamerBaseStatusCount { get; init; }

    public int DeletedTamerLevelStatusCount { get; init; }

    public int DeletedDigimonLevelStatusCount { get; init; }

    public int InsertedTamerBaseStatusCount { get; init; }

    public int InsertedTamerLevelStatusCount { get; init; }

    public int InsertedDigimonLevelStatusCount { get; init; }
}
