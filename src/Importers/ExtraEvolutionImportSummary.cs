/*
 * Holds init-only integer counts in three sets (record, deleted and inserted) for the NPC,
 * information, evolution, material and required categories; any count left out of the initializer
 * stays zero.
 */
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public sealed class ExtraEvolutionImportSummary
{
    public int NpcRecordCount { get; init; }
    public int InformationRecordCount { get; init; }
    public int EvolutionRecordCount { get; init; }
    public int MaterialRecordCount { get; init; }
    public int RequiredRecordCount { get; init; }

    /// <summary>
    /// The deleted and inserted sets follow the same five categories, so each one can be set next
    /// to its matching record count.
    /// </summary>
    public int DeletedNpcCount { get; init; }
    public int DeletedInformationCount { get; init; }
    public int DeletedEvolutionCount { get; init; }
    public int DeletedMaterialCount { get; init; }
    public int DeletedRequiredCount { get; init; }

    public int InsertedNpcCount { get; init; }
    public int InsertedInformationCount { get; init; }
    public int InsertedEvolutionCount { get; init; }
    public int InsertedMaterialCount { get; init; }
    public int InsertedRequiredCount { get; init; }
}
