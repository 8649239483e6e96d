/*
 * Holds the tallies from one NPC package import as integer counts, in groups that run from parsed
 * source records to rows deleted and inserted.
 */
namespace XmlTool.Importers;

/// <summary>
/// As a sealed record with init-only properties, a summary is filled once through an object
/// initializer, and a changed copy needs a with-expression. Two summaries compare equal only when
/// every count matches. Any count left unassigned stays zero, so a zero can mean either nothing
/// counted or never set.
/// </summary>
public sealed record NpcPackageImportSummary
{
    public int NpcRecordCount { get; init; }
    public int IgnoredNoMapNpcCount { get; init; }
    public int IgnoredEmptyPortalCount { get; init; }
    public int DistinctNpcCount { get; init; }
    public int DistinctMapCount { get; init; }

    public int ShopNpcCount { get; init; }
    public int TradeItemCount { get; init; }
    public int PortalNpcCount { get; init; }
    public int PortalEntryCount { get; init; }
    public int PortalRequirementCount { get; init; }
    public int ModelInfoCount { get; init; }
    public int NpcEventCount { get; init; }

    public int CurrentNpcCount { get; init; }
    public int ExistingNpcCount { get; init; }
    public int MissingNpcCount { get; init; }
    public int MissingAssetMapCount { get; init; }

    public int ExistingNpcItemCount { get; init; }
    public int ExistingNpcPortalCount { get; init; }
    public int ExistingNpcPortalAmountCount { get; init; }
    public int ExistingNpcPortalRequirementCount { get; init; }

    public int InsertedNpcCount { get; init; }
    public int DeletedNpcItemCount { get; init; }
    public int DeletedNpcPortalCount { get; init; }
    public int DeletedNpcPortalAmountCount { get; init; }
    public int DeletedNpcPortalRequirementCount { get; init; }
    public int InsertedNpcItemCount { get; init; }
    public int InsertedNpcPortalCount { get; init; }
    public int InsertedNpcPortalAmountCount { get; init; }
    public int InsertedNpcPortalRequirementCount { get; init; }
}
