/*
 * Validates a nature package made of Nature.xml and a BaseElement.xml in the same directory, and
 * returns counts, sorted id lists and value ranges as a summary. Each loader reads its file
 * through LoadRequiredRoot and ReadRequiredInt, which throw with a 1-based row context on the
 * first missing node, wrong root or non-integer value. A summary is therefore produced only when
 * both files pass every structural check. Each Nature row must hold exactly 11 elements indexed 0
 * to 10, and every compare type must hold 5 base types of 5 points each. Values are collected and
 * reported but never range-checked.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace XmlTool.Importers;

public sealed class NatureProfileSummary
{
    public int NatureCount { get; init; }
    public int NatureElementCount { get; init; }
    public int DuplicateNatureIdCount { get; init; }
    public int CompareTypeCount { get; init; }
    public int BaseTypeCount { get; init; }
    public int PointCount { get; init; }
    public string NatureIds { get; init; } = string.Empty;
    public string CompareTypes { get; init; } = string.Empty;
    public string NatureValueRange { get; init; } = string.Empty;
    public string BaseElementValueRange { get; init; } = string.Empty;
}

public static class NatureProfileInspector
{
    public static NatureProfileSummary ValidatePackage(string natureXmlPath)
    {
        // GetDirectoryName returns null for a root or null path, which throws here. For a bare
        // file name it returns an empty string, and BaseElement.xml is then resolved against the
        // working directory.
        var packageRoot = Path.GetDirectoryName(natureXmlPath)
                         ?? throw new InvalidOperationException("Nature package path does not have a directory.");
        var natures = LoadNatureRows(natureXmlPath);
        var baseElements = LoadBaseElementRows(Path.Combine(packageRoot, "BaseElement.xml"), out var compareTypeCount, out var baseTypeCount);

        return new NatureProfileSummary
        {
            NatureCount = natures.Count,
            NatureElementCount = natures.Sum(x => x.Elements.Count),
            DuplicateNatureIdCount = natures.GroupBy(x => x.Id).Where(x => x.Count() > 1).Sum(x => x.Count() - 1),
            CompareTypeCount = compareTypeCount,
            BaseTypeCount = baseTypeCount,
            PointCount = baseElements.Count,
            NatureIds = string.Join(", ", natures.Select(x => x.Id).OrderBy(x => x)),
            CompareTypes = string.Join(", ", baseElements.Select(x => x.CompareType).Distinct().OrderBy(x => x)),
            NatureValueRange = FormatRange(natures.SelectMany(x => x.Elements).Select(x => x.Value)),
            BaseElementValueRange = FormatRange(baseElements.Select(x => x.Value))
        };
    }

    private static List<NatureRow> LoadNatureRows(string xmlPath)
    {
        var root = LoadRequiredRoot(xmlPath, "NatureTable");
        var natures = new List<NatureRow>();
        var recordIndex = 0;

        // Only direct <Nature> children count. recordIndex is 1-based and appears in every error
        // message for that row.
        foreach (var natureNode in root.Elements("Nature"))
        {
            recordIndex++;
            var recordContext = $"Nature row {recordIndex}";
            var id = ReadRequiredInt(natureNode, "Id", recordContext);
            var elements = natureNode.Element("Elements")
                ?? throw new InvalidOperationException(recordContext + " is missing required <Elements> node.");
            var elementRows = new List<NatureElementRow>();
            var elementIndex = 0;

            foreach (var elementNode in elements.Elements("Element"))
            {
                elementIndex++;
                var elementContext = $"{recordContext} element {elementIndex}";
                var index = ReadRequiredInt(elementNode, "Index", elementContext);
                var value = ReadRequiredInt(elementNode, "Value", elementContext);

                elementRows.Add(new NatureElementRow
                {
                    Index = index,
                    Value = value
                });
            }

            // The count is checked before the index set, so a row with 10 elements reports the
            // wrong count rather than the missing index.
            if (elementRows.Count != 11)
            {
                throw new InvalidOperationException(
                    $"{recordContext} must contain exactly 11 <Element> rows, but contains {elementRows.Count}.");
            }

            // These two strings serve only the error message below.
            var expectedIndexes = string.Join(", ", Enumerable.Range(0, 11));
            var actualIndexes = string.Join(", ", elementRows.Select(x => x.Index).OrderBy(x => x));
            // Sorting makes the file order irrelevant, and the comparison then demands each of 0
            // through 10 exactly once. For example, indexes 0 to 9 plus a second 9 sort to a
            // sequence ending 9, 9, which fails even though the count is 11.
            var normalizedIndexes = elementRows.Select(x => x.Index).OrderBy(x => x).ToArray();

            if (!normalizedIndexes.SequenceEqual(Enumerable.Range(0, 11)))
            {
                throw new InvalidOperationException(
                    $"{recordContext} has invalid element indexes. Expected [{expectedIndexes}], got [{actualIndexes}].");
            }

            natures.Add(new NatureRow
            {
                Id = id,
                Elements = elementRows
            });
        }

        // Checked after the loop, so a root with no <Nature> children passes every per-row check
        // and fails only here.
        if (natures.Count == 0)
        {
            throw new InvalidOperationException("Nature.xml does not contain any <Nature> rows.");
        }

        return natures;
    }

    private static List<BaseElementPointRow> LoadBaseElementRows(string xmlPath, out int compareTypeCount, out int baseTypeCount)
    {
        var root = LoadRequiredRoot(xmlPath, "BaseElementTable");
        var rows = new List<BaseElementPointRow>();
        // Out parameters must be assigned on every return path. Starting both at zero also makes
        // them totals over the whole file rather than per compare type.
        compareTypeCount = 0;
        baseTypeCount = 0;

        foreach (var compareTypeNode in root.Elements("CompareType"))
        {
            // Incremented before Type is read, so error contexts are 1-based. Compare types are
            // numbered by their position in the file, not by their Type value.
            compareTypeCount++;
            var recordContext = $"BaseElement CompareType {compareTypeCount}";
            var compareType = ReadRequiredInt(compareTypeNode, "Type", recordContext);
            var baseTypesNode = compareTypeNode.Element("BaseTypes")
                ?? throw new InvalidOperationException(recordContext + " is missing required <BaseTypes> node.");
            var baseTypes = baseTypesNode.Elements("BaseType").ToList();

            // Exactly five base types are required under each compare type, each with exactly five
            // points, so every compare type contributes 25 point rows.
            if (baseTypes.Count != 5)
            {
                throw new InvalidOperationException(
                    $"{recordContext} must contain exactly 5 <BaseType> rows, but contains {baseTypes.Count}.");
            }

            var baseTypeIndex = 0;
            foreach (var baseTypeNode in baseTypes)
            {
                baseTypeIndex++;
                // Not reset for each compare type; it accumulates across the file and ends at 5
                // times compareTypeCount.
                baseTypeCount++;
                var baseTypeContext = $"{recordContext} base type {baseTypeIndex}";
                var baseType = ReadRequiredInt(baseTypeNode, "Type", baseTypeContext);
                var pointsNode = baseTypeNode.Element("Points")
                    ?? throw new InvalidOperationException(baseTypeContext + " is missing required <Points> node.");
                var points = pointsNode.Elements("Point").ToList();

                if (points.Count != 5)
                {
                    throw new InvalidOperationException(
                        $"{baseTypeContext} must contain exactly 5 <Point> rows, but contains {points.Count}.");
                }

                var pointIndex = 0;
                foreach (var pointNode in points)
                {
                    pointIndex++;
                    var pointContext = $"{baseTypeContext} point {pointIndex}";
                    // Each point becomes its own flat row that repeats its parents' Type values,
                    // and rows keep document order.
                    rows.Add(new BaseElementPointRow
                    {
                        CompareType = compareType,
                        BaseType = baseType,
                        TargetType = ReadRequiredInt(pointNode, "TargetType", pointContext),
                        Value = ReadRequiredInt(pointNode, "Value", pointContext)
                    });
                }
            }
        }

        // A root with no <CompareType> children skips the loop entirely and fails only here.
        if (compareTypeCount == 0)
        {
            throw new InvalidOperationException("BaseElement.xml does not contain any <CompareType> rows.");
        }

        return rows;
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

        // Only the local name is compared, so a namespace on the root element does not affect this
        // check.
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

        // Same parse rule as elsewhere: invariant culture, with surrounding whitespace and a
        // leading sign allowed. So " +7 " gives 7, while "7.0" throws with the raw text quoted in
        // the message.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException(
                $"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private static string FormatRange(IEnumerable<int> values)
    {
        // Materialized once so that Min and Max do not each enumerate the source. For example,
        // values 3, -2 and 7 give "-2 to 7".
        var snapshot = values.ToArray();
        if (snapshot.Length == 0)
        {
            return "n/a";
        }

        return $"{snapshot.Min()} to {snapshot.Max()}";
    }

    private sealed class NatureRow
    {
        public int Id { get; init; }
        public List<NatureElementRow> Elements { get; init; } = new();
    }

    private sealed class NatureElementRow
    {
        public int Index { get; init; }
        public int Value { get; init; }
    }

    private sealed class BaseElementPointRow
    {
        public int CompareType { get; init; }
        public int BaseType { get; init; }
        public int TargetType { get; init; }
        public int Value { get; init; }
    }
}
