/*
 * Holds result counts and formatted strings for a talk-data profile. Every property is init-only,
 * so values are fixed when the object is built.
 */
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public sealed class TalkProfileSummary
{
    public int DigimonTalkCount { get; init; }
    public int EventTalkCount { get; init; }
    public int MessageTalkCount { get; init; }
    public int TipCount { get; init; }
    public int LoadingTipCount { get; init; }
    /// <summary>
    /// Like the other duplicate counts, this is a plain integer whose computation is not defined
    /// here.
    /// </summary>
    public int DuplicateDigimonTalkIdCount { get; init; }
    public int DuplicateEventTalkIdCount { get; init; }
    public int DuplicateMessageTalkIdCount { get; init; }
    public int DuplicateTipIdCount { get; init; }
    public int DuplicateLoadingTipIdCount { get; init; }
    public int LongStringCount { get; init; }
    /// <summary>
    /// The string properties start as empty strings rather than null, so a property left unset
    /// reads as "".
    /// </summary>
    public string DigimonTalkIdRange { get; init; } = string.Empty;
    public string EventTalkIdRange { get; init; } = string.Empty;
    public string MessageTalkIdRange { get; init; } = string.Empty;
    public string TipIdRange { get; init; } = string.Empty;
    public string LoadingTipIdRange { get; init; } = string.Empty;
    public string DigimonTalkTypes { get; init; } = string.Empty;
    public string MessageTypes { get; init; } = string.Empty;
    public string MessageButtonTypes { get; init; } = string.Empty;
    public string LoadingTipLevelRange { get; init; } = string.Empty;
}
