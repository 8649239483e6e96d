/*
 * Holds init-only counts and two range strings describing a UI text table; both range strings
 * default to empty until a caller assigns them.
 */
namespace XmlTool.Importers;

public sealed class UITextProfileSummary
{
    public int UITextCount { get; init; }
    public int NonEmptyTextCount { get; init; }
    public int EmptyTextCount { get; init; }
    public int DuplicateHashKeyCount { get; init; }
    public int NegativeHashKeyCount { get; init; }
    public int FormatTextCount { get; init; }
    public int MaxTextLength { get; init; }
    public string HashKeyRange { get; init; } = string.Empty;
    public string TextLengthRange { get; init; } = string.Empty;
}
