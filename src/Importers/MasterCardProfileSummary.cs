/*
 * Holds a set of integer counts that are set once, at creation, through init-only properties. The
 * class does no computation or checking of its own, so whatever builds it fills every value.
 */
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public sealed class MasterCardProfileSummary
{
    public int AttributeCount { get; init; }
    public int DigimonImagePathCount { get; init; }
    public int ElementalCount { get; init; }
    public int LeaderAbilityCount { get; init; }
    public int LeaderAbilityTermCount { get; init; }
    public int LeaderCount { get; init; }
    public int MasterCardCount { get; init; }
    public int MasterCardGradeCount { get; init; }
    public int MasterFilterCount { get; init; }
    public int PlatePathCount { get; init; }
    public int DuplicateCardIdCount { get; init; }
    public int DuplicateLeaderIdCount { get; init; }
    public int DistinctSealItemCount { get; init; }
}
