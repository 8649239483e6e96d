/*
 * Loads an XML file whose root must be <UITexts>, reads the Text and HashKey of each <UIText>
 * child into private rows, and reduces those rows to a UITextProfileSummary of counts and min/max
 * ranges. The file is rejected as a whole if it is missing, has the wrong root, has a bad field or
 * has no rows. Each helper throws with a row-numbered context, so the first bad row stops
 * validation.
 */
namespace XmlTool.Importers;

using System.Globalization;
using System.Xml.Linq;

public static class UITextProfileInspector
{
    /// <summary>
    /// Only direct &lt;UIText&gt; children of the root are read, and other child elements are
    /// ignored. Failures surface as FileNotFoundException or InvalidOperationException, never as a
    /// partial summary.
    /// </summary>
    public static UITextProfileSummary ValidateXml(string uiTextXmlPath)
    {
        var root = LoadRequiredRoot(uiTextXmlPath, "UITexts");
        var rows = new List<UITextRow>();

        var rowNumber = 0;
        foreach (var element in root.Elements("UIText"))
        {
            // The row number is 1-based and counts only <UIText> elements, so the third such
            // element is reported as "UIText row 3".
            rowNumber++;
            var context = $"UIText row {rowNumber}";
            // Text is read before HashKey, so a row that lacks both is reported as missing Text.
            var text = ReadRequiredString(element, "Text", context);
            var hashKey = ReadRequiredLong(element, "HashKey", context);

            rows.Add(new UITextRow { HashKey = hashKey, Text = text });
        }

        // This check has to run before the summary is built, because Max over an empty sequence
        // would throw a less helpful exception.
        if (rows.Count == 0)
        {
            throw new InvalidOperationException("UIText.xml does not contain any <UIText> rows.");
        }

        // IsNullOrEmpty splits the rows into two groups, so NonEmptyTextCount plus EmptyTextCount
        // always equals UITextCount.
        var result = new UITextProfileSummary
        {
            UITextCount = rows.Count,
            NonEmptyTextCount = rows.Count(x => !string.IsNullOrEmpty(x.Text)),
            EmptyTextCount = rows.Count(x => string.IsNullOrEmpty(x.Text)),
            DuplicateHashKeyCount = CountDuplicates(rows.Select(x => x.HashKey)),
            NegativeHashKeyCount = rows.Count(x => x.HashKey < 0),
            FormatTextCount = rows.Count(x => ContainsFormatMarker(x.Text)),
            HashKeyRange = FormatRange(rows.Select(x => x.HashKey)),
            TextLengthRange = FormatRange(rows.Select(x => x.Text.Length)),
            MaxTextLength = rows.Max(x => x.Text.Length),
        };

        return result;
    }

    private static XElement LoadRequiredRoot(string xmlPath, string expectedRootName)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException($"{Path.GetFileName(xmlPath)} not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root ?? throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} is missing a root node.");
        // Only the local name is compared, so a root named UITexts in any XML namespace is
        // accepted.
        if (root.Name.LocalName != expectedRootName)
        {
            throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} root node must be <{expectedRootName}>.");
        }

        return root;
    }

    private static long ReadRequiredLong(XElement parent, string elementName, string recordContext)
    {
        var value = parent.Element(elementName);
        if (value is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -5 " parses
        // to -5, while "1.0" or a value beyond the long range fails.
        if (!long.TryParse(value.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{value.Value}'.");
        }

        return parsed;
    }

    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        var value = parent.Element(elementName);
        if (value is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // Keep the value exactly as stored so placeholders like %s and #a stay unchanged.
        return value.Value;
    }

    private static bool ContainsFormatMarker(string text)
    {
        // Any '%' or '#' anywhere in the text counts, so "50%" is tallied as formatted even though
        // it holds no placeholder.
        return text.Contains('%') || text.Contains('#');
    }

    /// <summary>
    /// Counts surplus occurrences rather than distinct duplicated keys: for the keys 7, 7, 7, 9 the
    /// group of 7 contributes 2, giving a result of 2.
    /// </summary>
    private static int CountDuplicates(IEnumerable<long> values)
    {
        return values
            .GroupBy(x => x)
            .Where(x => x.Count() > 1)
            .Sum(x => x.Count() - 1);
    }

    private static string FormatRange(IEnumerable<long> values)
    {
        var array = values.ToArray();
        // Gives "n/a" when there are no values, otherwise "min to max"; for example, the keys -3
        // and 10 give "-3 to 10".
        return array.Length == 0 ? "n/a" : $"{array.Min()} to {array.Max()}";
    }

    private static string FormatRange(IEnumerable<int> values)
    {
        var array = values.ToArray();
        return array.Length == 0 ? "n/a" : $"{array.Min()} to {array.Max()}";
    }

    private sealed class UITextRow
    {
        public long HashKey { get; init; }

        public string Text { get; init; } = string.Empty;
    }
}
