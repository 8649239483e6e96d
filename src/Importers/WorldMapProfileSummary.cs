/*
 * Holds a world-map profile as counts and preformatted text fields, all init-only, so a summary
 * stays fixed once it is built.
 */
namespace XmlTool.Importers;


public sealed class WorldMapProfileSummary
{
    public int WorldCount { get; init; }

    public int AreaCount { get; init; }

    public int DuplicateWorldIdCount { get; init; }

    public int DuplicateAreaMapIdCount { get; init; }

    public int LongStringCount { get; init; }

    public int InvalidGaussianBlurCount { get; init; }

    /// <summary>
    /// The string members default to empty rather than null, so a range or type list that was never
    /// assigned reads as empty text.
    /// </summary>
    public string WorldIdRange { get; init; } = string.Empty;

    public string AreaMapIdRange { get; init; } = string.Empty;

    public string WorldTypes { get; init; } = string.Empty;

    public string AreaTypes { get; init; } = string.Empty;

    public string FieldTypes { get; init; } = string.Empty;

    public string WorldUiXRange { get; init; } = string.Empty;

    public string WorldUiYRange { get; init; } = string.Empty;

    public string AreaUiXRange { get; init; } = string.Empty;

    public string AreaUiYRange { get; init; } = string.Empty;
}
