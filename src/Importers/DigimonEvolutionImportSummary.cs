/*
 * Carries counts reported by an evolution import through init-only properties: rows read per
 * source, plus rows deleted and inserted per table.
 */
namespace XmlTool.Importers;

/// <summary>
/// Holds only data; callers set each count once when constructing it.
/// </summary>
public sealed class DigimonEvolutionImportSummary
{
    public int EvolutionRecordCount { get; init; }
    public int EvolutionLineRecordCount { get; init; }
    public int EvolutionStageRecordCount { get; init; }
    public int BattleEvolutionRecordCount { get; init; }
    public int DeletedEvolutionCount { get; init; }
    public int DeletedEvolutionLineCount { get; init; }
    public int DeletedEvolutionStageCount { get; init; }
    public int InsertedEvolutionCount { get; init; }
    public int InsertedEvolutionLineCount { get; init; }
    public int InsertedEvolutionStageCount { get; init; }
}
