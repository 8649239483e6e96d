/*
 * Carries fifteen integer counts, each settable only during object initialization, for callers to
 * fill in and read back as a result record. No logic here computes or checks them, so any relation
 * between the counts depends on whoever populates them.
 */
namespace XmlTool.Importers;

public sealed class MapPortalAssetImportSummary
{
    public int PortalGroupCount { get; init; }
    public int XmlPortalCount { get; init; }
    public int DuplicatePortalIdCount { get; init; }
    public int PortalCountMismatchGroupCount { get; init; }
    public int DistinctSourceMapCount { get; init; }
    public int DistinctDestinationMapCount { get; init; }
    public int LocalPortalCount { get; init; }
    public int IgnoredInvalidDestinationPortalCount { get; init; }
    public int MissingAssetMapCount { get; init; }
    public int CurrentPortalCount { get; init; }
    public int ExistingXmlPortalCount { get; init; }
    public int MissingXmlPortalCount { get; init; }
    public int PreservedDbOnlyPortalCount { get; init; }
    public int UpdatedPortalCount { get; init; }
    public int InsertedPortalCount { get; init; }
}
