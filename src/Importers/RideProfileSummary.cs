/*
 * Holds init-only counts and preformatted text describing a set of ride entries, including checks
 * against Digimon base and item tables.
 */
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public sealed class RideProfileSummary
{
    /// <summary>
    /// String members such as ranges and value lists default to empty rather than null.
    /// </summary>
    public int RideCount { get; init; }
    public string DigimonIdRange { get; init; } = string.Empty;
    public int DistinctDigimonCount { get; init; }
    public int DuplicateDigimonIdCount { get; init; }
    public string ChangeRideValues { get; init; } = string.Empty;
    public string RideTypes { get; init; } = string.Empty;
    public string MoveSpeedRange { get; init; } = string.Empty;
    public string AnimationRateRange { get; init; } = string.Empty;
    public string NeedCountRange { get; init; } = string.Empty;
    public int OpenInfoCount { get; init; }
    public int EmptyOpenInfoSlotCount { get; init; }
    public int InvalidOpenInfoSlotCount { get; init; }
    public int DistinctOpenItemCount { get; init; }
    public int MissingDigimonBaseInfoCount { get; init; }
    public int MissingItemInfoCount { get; init; }
}
