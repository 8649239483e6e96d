/*
 * Loads a single tutorial XML table, reads each row's optional Index and required s_szText, and
 * summarises the rows. A blank or absent Index falls back to the row's zero-based position and is
 * counted as missing, while an Index that is present but not an integer throws. The indexes are
 * then compared with the sequence 0..n-1 for duplicates and gaps, and text lengths are measured
 * against a 256-character limit. An absent file, a wrong root, a missing text element or an empty
 * table all throw.
 */
using System.Globalization;
using System.Xml.Linq;

namespace XmlTool.Importers;

public sealed class TutorialProfileSummary
{
    public int TutorialCount { get; init; }
    public int NonEmptyTextCount { get; init; }
    public int DuplicateIndexCount { get; init; }
    public int MissingIndexCount { get; init; }
    /// <summary>
    /// Acts as a flag rather than a count: it is 1 whenever the sorted indexes differ from 0..n-1,
    /// and 0 otherwise.
    /// </summary>
    public int NonContiguousIndexCount { get; init; }
    public int LongTextCount { get; init; }
    public int MaxTextLength { get; init; }
    public string IndexRange { get; init; } = string.Empty;
    public string TextLengthRange { get; init; } = string.Empty;
}

public static class TutorialProfileInspector
{
    /// <summary>
    /// Texts longer than 255 characters, that is 256 or more, are counted as long.
    /// </summary>
    private const int TutorialTextLength = 256;

    public static TutorialProfileSummary ValidateXml(string tutorialXmlPath)
    {
        var root = LoadRequiredRoot(tutorialXmlPath, "TutorialTable");
        var rows = new List<TutorialRow>();
        var recordNumber = 0;
        var missingIndexCount = 0;
        foreach (var element in root.Elements("Tutorial"))
        {
            recordNumber++;
            var context = $"Tutorial row {recordNumber}";
            var indexElement = element.Element("Index");
            int rowIndex;
            // Whitespace-only Index text counts as missing, so for the third row the fallback
            // index is 2.
            if (indexElement == null || string.IsNullOrWhiteSpace(indexElement.Value))
            {
                rowIndex = recordNumber - 1;
                missingIndexCount++;
            }
            else
            {
                rowIndex = ReadRequiredInt(element, "Index", context);
            }

            // The element must exist but may be empty; an empty text counts toward TutorialCount
            // but not NonEmptyTextCount.
            var text = ReadRequiredString(element, "s_szText", context);
            rows.Add(new TutorialRow
            {
                Index = rowIndex,
                TextLength = text.Length,
                HasText = !string.IsNullOrEmpty(text)
            });
        }

        if (rows.Count == 0)
        {
            throw new InvalidOperationException("Tutorial.xml does not contain any <Tutorial> rows.");
        }

        // Sorting makes order irrelevant: for three rows, indexes 2,0,1 match but 1,2,3 do not,
        // and any duplicate also breaks the match.
        var expectedIndexes = Enumerable.Range(0, rows.Count).ToArray();
        var actualIndexes = rows.Select(x => x.Index).OrderBy(x => x).ToArray();
        return new TutorialProfileSummary
        {
            TutorialCount = rows.Count,
            NonEmptyTextCount = rows.Count(x => x.HasText),
            DuplicateIndexCount = CountDuplicates(rows.Select(x => x.Index)),
            MissingIndexCount = missingIndexCount,
            NonContiguousIndexCount = actualIndexes.SequenceEqual(expectedIndexes) ? 0 : 1,
            LongTextCount = rows.Count(x => x.TextLength > TutorialTextLength - 1),
            IndexRange = FormatRange(rows.Select(x => x.Index)),
            TextLengthRange = FormatRange(rows.Select(x => x.TextLength)),
            MaxTextLength = rows.Max(x => x.TextLength)
        };
    }

    private static XElement LoadRequiredRoot(string xmlPath, string expectedRootName)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException($"{Path.GetFileName(xmlPath)} not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root ?? throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} is missing a root node.");
        if (root.Name.LocalName != expectedRootName)
        {
            throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} root node must be <{expectedRootName}>.");
        }

        return root;
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        // Returns the concatenated text of the element and its descendants, and an empty element
        // gives an empty string rather than an error.
        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        return element.Value;
    }

    private static int CountDuplicates(IEnumerable<int> values)
        => values.GroupBy(x => x).Where(x => x.Count() > 1).Sum(x => x.Count() - 1);

    private static string FormatRange(IEnumerable<int> values)
    {
        var materialized = values.ToArray();
        return materialized.Length == 0 ? "n/a" : $"{materialized.Min()} to {materialized.Max()}";
    }

    private sealed class TutorialRow
    {
        public int Index { get; init; }
        public int TextLength { get; init; }
        public bool HasText { get; init; }
    }
}
