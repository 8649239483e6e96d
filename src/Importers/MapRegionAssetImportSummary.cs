/*
 * Holds the counts that one map-region import run reports, each set once through init accessors
 * and read-only afterwards.
 */
namespace XmlTool.Importers;

public sealed class MapRegionAssetImportSummary
{
    /// <summary>
    /// Any count a caller leaves unset reads as zero.
    /// </summary>
    public int MapGroupCount { get; init; }
    public int RegionCount { get; init; }
    public int DistinctMapCount { get; init; }
    public int MissingAssetMapCount { get; init; }
    public int CurrentMapRegionListCount { get; init; }
    public int CurrentMapRegionCount { get; init; }
    public int UpdatedMapRegionListCount { get; init; }
    public int InsertedMapRegionListCount { get; init; }
    public int DeletedMapRegionCount { get; init; }
    public int InsertedMapRegionCount { get; init; }
    public int BuffRegionCount { get; init; }
    public int LimitEvoRegionCount { get; init; }
}
