/*
 * Loads an XML file whose root must be <WeatherTable> and walks its WeatherGroup, Weather and
 * Element levels, collecting each level into its own flat list. While walking, it counts two
 * consistency failures per Weather: the declared s_nElementCount against the real number of
 * Element children, and the sum of the elements' s_nTime_Min against s_nTotalLoopMin. After the
 * walk, the three lists are reduced to a WeatherProfileSummary of counts, ranges and a distinct
 * type list. Any missing or unparsable field throws with a context that names the group, weather
 * and element positions, so one bad field rejects the whole file.
 */
namespace XmlTool.Importers;

using System.Globalization;
using System.Xml.Linq;

/// <summary>
/// A plain result object with init-only members; the inspector fills the range strings as "min to
/// max" or "n/a", and they stay empty if never set.
/// </summary>
public sealed class WeatherProfileSummary
{
    public int WeatherGroupCount { get; init; }

    public int WeatherCount { get; init; }

    public int WeatherElementCount { get; init; }

    public int DistinctMapCount { get; init; }

    /// <summary>
    /// Counts surplus occurrences, so three groups sharing one GroupIndex add 2.
    /// </summary>
    public int DuplicateGroupIndexCount { get; init; }

    public int EmptyGroupCount { get; init; }

    public int EmptyWeatherElementCount { get; init; }

    /// <summary>
    /// Counts the Weather entries that fail the check, not the size of the difference.
    /// </summary>
    public int ElementCountMismatchCount { get; init; }

    public int TotalLoopMismatchCount { get; init; }

    public string MapIdRange { get; init; } = string.Empty;

    public string RadiusRange { get; init; } = string.Empty;

    public string TotalLoopRange { get; init; } = string.Empty;

    public string WeatherTypes { get; init; } = string.Empty;

    public string WeatherLevelRange { get; init; } = string.Empty;

    public string ElementTimeRange { get; init; } = string.Empty;

    public string FatigueRange { get; init; } = string.Empty;
}

public static class WeatherProfileInspector
{
    public static WeatherProfileSummary ValidateXml(string weatherXmlPath)
    {
        var root = LoadRequiredRoot(weatherXmlPath, "WeatherTable");
        var groups = new List<WeatherGroupRow>();
        var weathers = new List<WeatherRow>();
        var elements = new List<WeatherElementRow>();

        var groupNumber = 0;
        var elementCountMismatchCount = 0;
        var totalLoopMismatchCount = 0;

        foreach (var groupElement in root.Elements("WeatherGroup"))
        {
            groupNumber++;
            var groupContext = $"WeatherGroup row {groupNumber}";
            // GroupIndex is read before any Weather child, so even a group with no weathers must
            // carry a valid GroupIndex.
            var groupIndex = ReadRequiredInt(groupElement, "GroupIndex", groupContext);
            var weatherNodes = groupElement.Elements("Weather").ToList();

            groups.Add(new WeatherGroupRow
            {
                GroupIndex = groupIndex,
                WeatherCount = weatherNodes.Count,
            });

            var weatherNumber = 0;
            foreach (var weatherElement in weatherNodes)
            {
                weatherNumber++;
                var weatherContext = $"{groupContext} weather {weatherNumber}";
                // The <Elements> node is required even when it holds no rows; a missing node
                // throws, while an empty one only raises EmptyWeatherElementCount.
                var elementNodes = weatherElement.Element("Elements")
                    ?? throw new InvalidOperationException($"{weatherContext} is missing required <Elements> node.");
                // The order of these reads decides which error is reported first: Elements,
                // s_nElementCount, s_nTotalLoopMin, s_dwMapID, s_nRadius, s_nCenterX, then
                // s_nCenterY.
                var declaredElementCount = ReadRequiredInt(weatherElement, "s_nElementCount", weatherContext);
                var actualElementRows = elementNodes.Elements("Element").ToList();
                var totalLoopMin = ReadRequiredUInt(weatherElement, "s_nTotalLoopMin", weatherContext);

                // A mismatch is tallied but does not stop parsing, and ElementCount stores the
                // real count; for example, a declared 3 with 2 Element rows adds 1 here and
                // records 2.
                if (declaredElementCount != actualElementRows.Count)
                {
                    elementCountMismatchCount++;
                }

                var weatherRow = new WeatherRow
                {
                    MapId = ReadRequiredUInt(weatherElement, "s_dwMapID", weatherContext),
                    Radius = ReadRequiredInt(weatherElement, "s_nRadius", weatherContext),
                    TotalLoopMin = totalLoopMin,
                    ElementCount = actualElementRows.Count,
                };

                // The centre coordinates are parsed only to enforce that they are present and are
                // valid ints; their values are discarded.
                _ = ReadRequiredInt(weatherElement, "s_nCenterX", weatherContext);
                _ = ReadRequiredInt(weatherElement, "s_nCenterY", weatherContext);
                weathers.Add(weatherRow);

                var elementNumber = 0;
                // This int sum is compared with the uint TotalLoopMin after C# widens both to
                // long, so a negative sum never matches; for example, times 10, 20 and 30 sum to
                // 60, which matches a TotalLoopMin of 60 but not one of 50.
                var actualLoopSum = 0;
                foreach (var element in actualElementRows)
                {
                    elementNumber++;
                    var elementContext = $"{weatherContext} element {elementNumber}";
                    var timeMin = ReadRequiredInt(element, "s_nTime_Min", elementContext);
                    actualLoopSum += timeMin;

                    var elementRow = new WeatherElementRow
                    {
                        Type = ReadRequiredInt(element, "s_Type", elementContext),
                        Level = ReadRequiredInt(element, "s_nLevel", elementContext),
                        TimeMin = timeMin,
                        Fatigue = ReadRequiredInt(element, "s_nFatigue", elementContext),
                    };

                    elements.Add(elementRow);
                }

                // A Weather with no Element rows skips this check, so a TotalLoopMin of 100 with
                // no elements is not a mismatch; it shows up in EmptyWeatherElementCount instead.
                if (actualElementRows.Count > 0 && actualLoopSum != totalLoopMin)
                {
                    totalLoopMismatchCount++;
                }
            }
        }

        // Only the group list is checked, so a file whose groups hold no Weather passes with
        // WeatherCount 0 and "n/a" for every weather and element range.
        if (groups.Count == 0)
        {
            throw new InvalidOperationException("Weather.xml does not contain any <WeatherGroup> rows.");
        }

        var result = new WeatherProfileSummary
        {
            WeatherGroupCount = groups.Count,
            WeatherCount = weathers.Count,
            WeatherElementCount = elements.Count,
            DistinctMapCount = weathers.Select(x => x.MapId).Distinct().Count(),
            DuplicateGroupIndexCount = CountDuplicates(groups.Select(x => x.GroupIndex)),
            EmptyGroupCount = groups.Count(x => x.WeatherCount == 0),
            EmptyWeatherElementCount = weathers.Count(x => x.ElementCount == 0),
            ElementCountMismatchCount = elementCountMismatchCount,
            TotalLoopMismatchCount = totalLoopMismatchCount,
            MapIdRange = FormatRange(weathers.Select(x => x.MapId)),
            RadiusRange = FormatRange(weathers.Select(x => x.Radius)),
            TotalLoopRange = FormatRange(weathers.Select(x => x.TotalLoopMin)),
            WeatherTypes = FormatDistinct(elements.Select(x => x.Type)),
            WeatherLevelRange = FormatRange(elements.Select(x => x.Level)),
            ElementTimeRange = FormatRange(elements.Select(x => x.TimeMin)),
            FatigueRange = FormatRange(elements.Select(x => x.Fatigue)),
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
        if (root.Name.LocalName != expectedRootName)
        {
            throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} root node must be <{expectedRootName}>.");
        }

        return root;
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var value = parent.Element(elementName);
        if (value is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // NumberStyles.Integer allows surrounding whitespace and a sign; text outside the int
        // range fails instead of wrapping.
        if (!int.TryParse(value.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{value.Value}'.");
        }

        return parsed;
    }

    private static uint ReadRequiredUInt(XElement parent, string elementName, string recordContext)
    {
        var value = parent.Element(elementName);
        if (value is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // A negative value such as "-1" cannot parse as uint, so it is reported as an invalid
        // unsigned integer.
        if (!uint.TryParse(value.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
        {
            throw new InvalidOperationException($"{recordContext} has invalid unsigned integer value in '{elementName}': '{value.Value}'.");
        }

        return parsed;
    }

    private static int CountDuplicates(IEnumerable<int> values)
    {
        // For the values 4, 4, 4, 5 the group of 4 contributes 2, so the result is 2.
        return values
            .GroupBy(x => x)
            .Where(x => x.Count() > 1)
            .Sum(x => x.Count() - 1);
    }

    private static string FormatRange(IEnumerable<int> values)
    {
        var array = values.ToArray();
        return array.Length == 0 ? "n/a" : $"{array.Min()} to {array.Max()}";
    }

    private static string FormatRange(IEnumerable<uint> values)
    {
        var array = values.ToArray();
        return array.Length == 0 ? "n/a" : $"{array.Min()} to {array.Max()}";
    }

    /// <summary>
    /// Removes duplicates and sorts ascending before joining with ", ", and gives "n/a" when there
    /// are no values.
    /// </summary>
    private static string FormatDistinct(IEnumerable<int> values)
    {
        var array = values.Distinct().OrderBy(x => x).ToArray();
        return array.Length == 0 ? "n/a" : string.Join(", ", array);
    }

    private sealed class WeatherGroupRow
    {
        public int GroupIndex { get; init; }

        public int WeatherCount { get; init; }
    }

    private sealed class WeatherRow
    {
        public uint MapId { get; init; }

        public int Radius { get; init; }

        public uint TotalLoopMin { get; init; }

        public int ElementCount { get; init; }
    }

    private sealed class WeatherElementRow
    {
        public int Type { get; init; }

        public int Level { get; init; }

        public int TimeMin { get; init; }

        public int Fatigue { get; init; }
    }
}
