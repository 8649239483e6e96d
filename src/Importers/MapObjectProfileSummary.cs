/*
 * Holds counts describing a map object profile, plus a text field of open types that defaults to
 * empty, all set once through init-only properties.
 */
namespace XmlTool.Importers;

public sealed class MapObjectProfileSummary
{
    public int MapGroupCount { get; init; }
    public int ObjectBucketCount { get; init; }
    public int MapObjectCount { get; init; }
    public int FactorCount { get; init; }
    public int DistinctMapCount { get; init; }
    public int DistinctObjectIdCount { get; init; }
    public int MissingAssetMapCount { get; init; }
    public string OpenTypes { get; init; } = string.Empty;
}
