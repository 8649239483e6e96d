/*
 * Checks a world-map data package: it reads the given world-map XML and the AreaMap.xml file
 * beside it, and returns a summary of counts, ID ranges and distinct type values. Both loaders
 * share the same readers, and those readers throw at the first missing or unparsable required
 * field. Problems that do not throw are only counted: strings that are too long, repeated IDs, and
 * gaussian-blur lists that do not hold exactly three entries. World rows are loaded before area
 * rows, so an error in the world file is reported before the area file is opened.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace XmlTool.Importers;

public static class WorldMapProfileInspector
{
    private const int NameLength = 48;
    private const int CommentLength = 256;

    /// <summary>
    /// AreaMap.xml is looked up in the directory of the given path. A path with no directory part,
    /// such as a root, throws before either file is read.
    /// </summary>
    public static WorldMapProfileSummary ValidatePackage(string worldMapXmlPath)
    {
        var packageDirectory = Path.GetDirectoryName(worldMapXmlPath)
            ?? throw new InvalidOperationException("WorldMap package path does not have a directory.");
        var worldRows = LoadWorldRows(worldMapXmlPath, out var worldLongStringCount);
        var areaRows = LoadAreaRows(RequiredPath(packageDirectory, "AreaMap.xml"), out var areaLongStringCount, out var invalidGaussianBlurCount);

        return new WorldMapProfileSummary
        {
            WorldCount = worldRows.Count,
            AreaCount = areaRows.Count,
            DuplicateWorldIdCount = CountDuplicates(worldRows.Select(x => x.Id)),
            DuplicateAreaMapIdCount = CountDuplicates(areaRows.Select(x => x.MapId)),
            LongStringCount = worldLongStringCount + areaLongStringCount,
            InvalidGaussianBlurCount = invalidGaussianBlurCount,
            WorldIdRange = FormatRange(worldRows.Select(x => x.Id)),
            AreaMapIdRange = FormatRange(areaRows.Select(x => x.MapId)),
            WorldTypes = FormatDistinct(worldRows.Select(x => x.WorldType)),
            AreaTypes = FormatDistinct(areaRows.Select(x => x.AreaType)),
            FieldTypes = FormatDistinct(areaRows.Select(x => x.FieldType)),
            WorldUiXRange = FormatRange(worldRows.Select(x => x.UiX)),
            WorldUiYRange = FormatRange(worldRows.Select(x => x.UiY)),
            AreaUiXRange = FormatRange(areaRows.Select(x => x.UiX)),
            AreaUiYRange = FormatRange(areaRows.Select(x => x.UiY)),
        };
    }

    /// <summary>
    /// Each row adds 0, 1 or 2 to longStringCount, one for each over-long string. The row number
    /// starts at 1 and appears in error messages.
    /// </summary>
    private static List<WorldRow> LoadWorldRows(string xmlPath, out int longStringCount)
    {
        var root = LoadRequiredRoot(xmlPath, "WorldMapTable");
        var rows = new List<WorldRow>();
        longStringCount = 0;
        var rowNumber = 0;

        foreach (var record in root.Elements("WorldMap"))
        {
            rowNumber++;
            var rowContext = $"WorldMap row {rowNumber}";
            // The strings are read before the integers, so a row missing both reports the missing
            // string field first.
            var name = ReadRequiredString(record, "s_szName", rowContext);
            var comment = ReadRequiredString(record, "s_szComment", rowContext);
            longStringCount += CountTooLong(name, NameLength);
            longStringCount += CountTooLong(comment, CommentLength);

            rows.Add(new WorldRow
            {
                Id = ReadRequiredInt(record, "s_nID", rowContext),
                WorldType = ReadRequiredInt(record, "s_nWorldType", rowContext),
                UiX = ReadRequiredInt(record, "s_nUI_X", rowContext),
                UiY = ReadRequiredInt(record, "s_nUI_Y", rowContext),
            });
        }

        // A file whose root has no <WorldMap> children throws instead of returning an empty
        // summary.
        if (rows.Count == 0)
        {
            throw new InvalidOperationException("WorldMap.xml does not contain any <WorldMap> rows.");
        }

        return rows;
    }

    private static List<AreaRow> LoadAreaRows(
        string xmlPath,
        out int longStringCount,
        out int invalidGaussianBlurCount)
    {
        var root = LoadRequiredRoot(xmlPath, "AreaMapTable");
        var rows = new List<AreaRow>();
        longStringCount = 0;
        invalidGaussianBlurCount = 0;
        var rowNumber = 0;

        foreach (var record in root.Elements("AreaMap"))
        {
            rowNumber++;
            var rowContext = $"AreaMap row {rowNumber}";
            var name = ReadRequiredString(record, "s_szName", rowContext);
            var comment = ReadRequiredString(record, "s_szComment", rowContext);
            longStringCount += CountTooLong(name, NameLength);
            longStringCount += CountTooLong(comment, CommentLength);

            // A missing <s_fGaussianBlur> node throws. A node with the wrong number of <Value>
            // children is only counted.
            var gaussianBlur = record.Element("s_fGaussianBlur")
                ?? throw new InvalidOperationException(rowContext + " is missing required <s_fGaussianBlur> node.");
            // Every <Value> must parse as a float, otherwise this throws. The values themselves
            // are not kept.
            var gaussianValues = gaussianBlur.Elements("Value")
                .Select((valueElement, valueIndex) => ReadRequiredFloat(valueElement, $"{rowContext} gaussian blur value {valueIndex + 1}"))
                .ToArray();
            // Zero values or four values both count once. Exactly three values does not count.
            if (gaussianValues.Length != 3)
            {
                invalidGaussianBlurCount++;
            }

            var row = new AreaRow
            {
                MapId = ReadRequiredInt(record, "s_nMapID", rowContext),
                AreaType = ReadRequiredInt(record, "s_nAreaType", rowContext),
                FieldType = ReadRequiredInt(record, "s_nFieldType", rowContext),
                UiX = ReadRequiredInt(record, "s_nUI_X", rowContext),
                UiY = ReadRequiredInt(record, "s_nUI_Y", rowContext),
            };
            // s_nFTDetail must be present and parse as an int, but the value is discarded and not
            // stored in the row.
            _ = ReadRequiredInt(record, "s_nFTDetail", rowContext);
            rows.Add(row);
        }

        if (rows.Count == 0)
        {
            throw new InvalidOperationException("AreaMap.xml does not contain any <AreaMap> rows.");
        }

        return rows;
    }

    private static string RequiredPath(string packageDirectory, string fileName)
    {
        var path = Path.Combine(packageDirectory, fileName);
        if (!File.Exists(path))
        {
            // The message holds only the file name; the full path is carried in
            // FileNotFoundException.FileName.
            throw new FileNotFoundException(fileName + " not found.", path);
        }

        return path;
    }

    /// <summary>
    /// XDocument.Load throws on malformed XML before the root name is checked.
    /// </summary>
    private static XElement LoadRequiredRoot(string xmlPath, string expectedRootName)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException(Path.GetFileName(xmlPath) + " not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root ?? throw new InvalidOperationException(Path.GetFileName(xmlPath) + " is missing a root node.");
        // Only the local name is compared, so a root in any XML namespace passes if its local name
        // matches.
        if (root.Name.LocalName != expectedRootName)
        {
            throw new InvalidOperationException(Path.GetFileName(xmlPath) + " root node must be <" + expectedRootName + ">.");
        }

        return root;
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException(recordContext + " is missing required field '" + elementName + "'.");
        // NumberStyles.Integer allows surrounding whitespace and a leading sign. Text outside the
        // int range, such as 3000000000, fails and throws.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException(recordContext + " is missing required field '" + elementName + "'.");
        // An empty element gives an empty string, which is accepted.
        return element.Value;
    }

    private static float ReadRequiredFloat(XElement element, string recordContext)
    {
        // NumberStyles.Float accepts a decimal point, an exponent such as "1e3" and a sign, but
        // not thousands separators.
        if (!float.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException(recordContext + " has invalid float value: '" + element.Value + "'.");
        }

        return value;
    }

    /// <summary>
    /// Counts a string once if its length reaches the fixed length. With 48, a 47-character name
    /// gives 0 and a 48-character name gives 1.
    /// </summary>
    private static int CountTooLong(string value, int fixedCharLength)
    {
        return value.Length > fixedCharLength - 1 ? 1 : 0;
    }

    /// <summary>
    /// Counts the extra occurrences beyond the first of each value. For example, 5, 5, 5, 7 gives
    /// 2.
    /// </summary>
    private static int CountDuplicates(IEnumerable<int> values)
    {
        return values
            .GroupBy(x => x)
            .Where(x => x.Count() > 1)
            .Sum(x => x.Count() - 1);
    }

    /// <summary>
    /// The values are not de-duplicated here; only the minimum and maximum matter. For example, 3,
    /// -1, 10 gives "-1 to 10".
    /// </summary>
    private static string FormatRange(IEnumerable<int> values)
    {
        var distinct = values.ToArray();
        return distinct.Length == 0 ? "n/a" : $"{distinct.Min()} to {distinct.Max()}";
    }

    /// <summary>
    /// Gives the unique values in ascending order. For example, 2, 0, 2 gives "0, 2".
    /// </summary>
    private static string FormatDistinct(IEnumerable<int> values)
    {
        var distinct = values.Distinct().OrderBy(x => x).ToArray();
        return distinct.Length == 0 ? "n/a" : string.Join(", ", distinct);
    }

    /// <summary>
    /// Holds only the integer fields of a world row; the name and comment are checked for length
    /// but not kept.
    /// </summary>
    private sealed class WorldRow
    {
        public int Id { get; init; }
        public int WorldType { get; init; }
        public int UiX { get; init; }
        public int UiY { get; init; }
    }

    private sealed class AreaRow
    {
        public int MapId { get; init; }
        public int AreaType { get; init; }
        public int FieldType { get; init; }
        public int UiX { get; init; }
        public int UiY { get; init; }
    }
}
