/*
 * Checks a New_Element package made of AttributeTypeUI.xml and a NatureTypeUI.xml in the same
 * directory, and reports id counts, duplicate counts and sorted id lists. Each row's id is kept,
 * while its Path and coordinate fields are read only to confirm they exist and parse, throwing
 * with a 1-based row context on the first failure. The attribute file must hold exactly 5 rows and
 * the nature file exactly 11. Duplicate ids are counted but not rejected.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace XmlTool.Importers;

public sealed class NewElementProfileSummary
{
    public int AttributeTypeUiCount { get; init; }
    public int NatureTypeUiCount { get; init; }
    public int DuplicateAttributeIdCount { get; init; }
    public int DuplicateNatureIdCount { get; init; }
    public string AttributeIds { get; init; } = string.Empty;
    public string NatureIds { get; init; } = string.Empty;
}

public static class NewElementProfileInspector
{
    public static NewElementProfileSummary ValidatePackage(string attributeTypeUiXmlPath)
    {
        // For a bare file name GetDirectoryName returns an empty string, so NatureTypeUI.xml is
        // then looked up relative to the working directory.
        var packageRoot = Path.GetDirectoryName(attributeTypeUiXmlPath)
                         ?? throw new InvalidOperationException("New_Element package path does not have a directory.");
        // The attribute file is checked completely first, so a missing nature file is reported
        // only after the attribute file passes.
        var attributeIds = LoadAttributeTypeUiIds(attributeTypeUiXmlPath);
        var natureIds = LoadNatureTypeUiIds(Path.Combine(packageRoot, "NatureTypeUI.xml"));

        return new NewElementProfileSummary
        {
            AttributeTypeUiCount = attributeIds.Count,
            NatureTypeUiCount = natureIds.Count,
            DuplicateAttributeIdCount = CountDuplicates(attributeIds),
            DuplicateNatureIdCount = CountDuplicates(natureIds),
            AttributeIds = string.Join(", ", attributeIds.OrderBy(x => x)),
            NatureIds = string.Join(", ", natureIds.OrderBy(x => x))
        };
    }

    private static List<int> LoadAttributeTypeUiIds(string xmlPath)
    {
        var root = LoadRequiredRoot(xmlPath, "AttributeTypeUITable");
        var ids = new List<int>();
        var recordIndex = 0;

        foreach (var node in root.Elements("AttributeTypeUI"))
        {
            recordIndex++;
            var recordContext = $"AttributeTypeUI row {recordIndex}";

            // Only the id is kept. The discarded reads below still throw on a missing or
            // non-integer field, which is their only effect.
            ids.Add(ReadRequiredInt(node, "AttributeId", recordContext));
            _ = ReadRequiredString(node, "Path", recordContext);
            _ = ReadRequiredInt(node, "X", recordContext);
            _ = ReadRequiredInt(node, "Y", recordContext);
            _ = ReadRequiredInt(node, "BarX", recordContext);
            _ = ReadRequiredInt(node, "BarY", recordContext);
        }

        // Checked after every row has been parsed, so a bad field in any row is reported before a
        // wrong row count.
        if (ids.Count != 5)
        {
            throw new InvalidOperationException(
                $"AttributeTypeUI.xml must contain exactly 5 <AttributeTypeUI> rows, but contains {ids.Count}.");
        }

        return ids;
    }

    private static List<int> LoadNatureTypeUiIds(string xmlPath)
    {
        var root = LoadRequiredRoot(xmlPath, "NatureTypeUITable");
        var ids = new List<int>();
        var recordIndex = 0;

        foreach (var node in root.Elements("NatureTypeUI"))
        {
            recordIndex++;
            var recordContext = $"NatureTypeUI row {recordIndex}";

            ids.Add(ReadRequiredInt(node, "NatureId", recordContext));
            _ = ReadRequiredString(node, "Path", recordContext);
            _ = ReadRequiredInt(node, "X", recordContext);
            _ = ReadRequiredInt(node, "Y", recordContext);
            _ = ReadRequiredInt(node, "GaugeX", recordContext);
            _ = ReadRequiredInt(node, "GaugeY", recordContext);
            _ = ReadRequiredInt(node, "Angle", recordContext);
        }

        // Same ordering as in the attribute file: field errors in any row surface before this
        // count check.
        if (ids.Count != 11)
        {
            throw new InvalidOperationException(
                $"NatureTypeUI.xml must contain exactly 11 <NatureTypeUI> rows, but contains {ids.Count}.");
        }

        return ids;
    }

    private static XElement LoadRequiredRoot(string xmlPath, string expectedRootName)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException($"{Path.GetFileName(xmlPath)} not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root
            ?? throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} is missing a root node.");

        if (root.Name.LocalName != expectedRootName)
        {
            throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} root node must be <{expectedRootName}>.");
        }

        return root;
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException(recordContext + " is missing required field '" + elementName + "'.");

        // Invariant culture, with surrounding whitespace and a leading sign allowed. So " 12 "
        // gives 12, while "12px" throws with the raw text quoted in the message.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException(
                $"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException(recordContext + " is missing required field '" + elementName + "'.");
        var value = element.Value;

        // Only a zero-length value fails. Whitespace-only text such as " " passes, while <Path/>
        // and <Path></Path> are both rejected.
        if (value.Length == 0)
        {
            throw new InvalidOperationException(recordContext + " has empty required value in '" + elementName + "'.");
        }

        return value;
    }

    /// <summary>
    /// Counts surplus occurrences: ids 3, 3, 5, 5, 5 give 1 + 2 = 3, and input with all ids
    /// distinct gives 0.
    /// </summary>
    private static int CountDuplicates(IEnumerable<int> values)
    {
        return values
            .GroupBy(x => x)
            .Where(x => x.Count() > 1)
            .Sum(x => x.Count() - 1);
    }
}
