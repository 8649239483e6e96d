/*
 * Parses a MapObjectTable XML file into map groups, object buckets and factors, checking that
 * every declared count matches its child rows, then reduces the parsed tree to totals and distinct
 * counts. ValidateXml works from the file alone. AssessDatabase also opens a SQL Server
 * connection, reads every MapId from Asset.Map and counts the XML map ids that are absent there.
 * Both go through LoadGroups, which throws on the first malformed record with a context string
 * that locates it, so no summary comes from a partly valid file. The nested private classes only
 * carry parsed data from LoadGroups to the summaries.
 */
using System.Data.Common;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public static class MapObjectProfileInspector
{
    /// <summary>
    /// Any parse failure from LoadGroups propagates unchanged. OpenTypes sorts the distinct factor
    /// open types numerically before joining them, so factors with types 3, 1 and 3 give "1, 3".
    /// </summary>
    public static MapObjectProfileSummary ValidateXml(string xmlPath)
    {
        var groups = LoadGroups(xmlPath);
        return new MapObjectProfileSummary
        {
            MapGroupCount = groups.Count,
            ObjectBucketCount = groups.Sum(x => x.Buckets.Count),
            MapObjectCount = groups.Sum(x => x.Buckets.Sum(y => y.ObjectCount)),
            FactorCount = groups.Sum(x => x.Buckets.Sum(y => y.Factors.Count)),
            DistinctMapCount = groups.Select(x => x.MapId).Distinct().Count(),
            DistinctObjectIdCount = groups.SelectMany(x => x.Buckets).Select(x => x.ObjectId).Distinct().Count(),
            OpenTypes = string.Join(", ", groups.SelectMany(x => x.Buckets).SelectMany(x => x.Factors).Select(x => x.OpenType).Distinct().OrderBy(x => x))
        };
    }

    /// <summary>
    /// The XML is parsed before the connection opens, so a bad file fails without touching the
    /// database. MissingAssetMapCount counts distinct map ids only: groups for maps 5, 5 and 7,
    /// checked against an Asset.Map holding only 5, give 1.
    /// </summary>
    public static MapObjectProfileSummary AssessDatabase(string connectionString, string xmlPath)
    {
        var groups = LoadGroups(xmlPath);
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        var assetMapIds = ReadIntSet(connection, "SELECT [MapId] FROM [Asset].[Map];");

        return new MapObjectProfileSummary
        {
            MapGroupCount = groups.Count,
            ObjectBucketCount = groups.Sum(x => x.Buckets.Count),
            MapObjectCount = groups.Sum(x => x.Buckets.Sum(y => y.ObjectCount)),
            FactorCount = groups.Sum(x => x.Buckets.Sum(y => y.Factors.Count)),
            DistinctMapCount = groups.Select(x => x.MapId).Distinct().Count(),
            DistinctObjectIdCount = groups.SelectMany(x => x.Buckets).Select(x => x.ObjectId).Distinct().Count(),
            MissingAssetMapCount = groups.Select(x => x.MapId).Distinct().Count(x => !assetMapIds.Contains(x)),
            OpenTypes = string.Join(", ", groups.SelectMany(x => x.Buckets).SelectMany(x => x.Factors).Select(x => x.OpenType).Distinct().OrderBy(x => x))
        };
    }

    /// <summary>
    /// Walks MapGroup, then ObjectBucket, then MapObject, then Factor, and checks each level's
    /// declared count against its child elements; child elements with other names are ignored.
    /// Throws FileNotFoundException for a missing path, and InvalidOperationException for a wrong
    /// root, a missing or non-integer field, a count mismatch or an empty table.
    /// </summary>
    private static List<MapObjectGroup> LoadGroups(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("MapObject.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root is null || root.Name.LocalName != "MapObjectTable")
        {
            throw new InvalidOperationException("MapObject.xml root node must be <MapObjectTable>.");
        }

        var groups = new List<MapObjectGroup>();
        var groupIndex = 0;
        foreach (var groupElement in root.Elements("MapGroup"))
        {
            groupIndex++;
            var context = $"MapObject MapGroup {groupIndex}";
            var mapId = ReadRequiredInt(groupElement, "MapId", context);
            // This is compared only after all buckets are parsed, so an error inside a bucket is
            // reported before a bucket-count mismatch.
            var bucketCount = ReadRequiredInt(groupElement, "ObjectBucketCount", context);
            var buckets = new List<MapObjectBucket>();

            foreach (var bucketElement in groupElement.Elements("ObjectBucket"))
            {
                var recordContext = $"{context} bucket {buckets.Count + 1}";
                var objectId = ReadRequiredInt(bucketElement, "ObjectId", recordContext);
                var objectCount = ReadRequiredInt(bucketElement, "ObjectCount", recordContext);
                var objectElements = bucketElement.Elements("MapObject").ToList();
                if (objectElements.Count != objectCount)
                {
                    throw new InvalidOperationException($"{recordContext} declares ObjectCount={objectCount}, but contains {objectElements.Count} <MapObject> rows.");
                }

                // Factors from every object in the bucket are flattened into this one list, so
                // which object a factor came from is not kept.
                var factors = new List<MapObjectFactor>();
                var objectIndex = 0;
                foreach (var objectElement in objectElements)
                {
                    // Numbered by the object's one-based position within this bucket.
                    objectIndex++;
                    var objectContext = $"{recordContext} object {objectIndex}";
                    // OrderNumber must be present and an integer, but its value is discarded.
                    _ = ReadRequiredInt(objectElement, "OrderNumber", objectContext);
                    var factorCount = ReadRequiredInt(objectElement, "FactorCount", objectContext);
                    var factorElements = objectElement.Elements("Factor").ToList();
                    if (factorElements.Count != factorCount)
                    {
                        throw new InvalidOperationException($"{objectContext} declares FactorCount={factorCount}, but contains {factorElements.Count} <Factor> rows.");
                    }

                    foreach (var factorElement in factorElements)
                    {
                        // Numbering comes from factors.Count, which spans the whole bucket: if the
                        // first object had two factors, the second object's first factor is
                        // reported as factor 3.
                        var factorContext = $"{objectContext} factor {factors.Count + 1}";
                        factors.Add(new MapObjectFactor
                        {
                            OpenType = ReadRequiredInt(factorElement, "OpenType", factorContext),
                            Count = ReadRequiredInt(factorElement, "FactorCount", factorContext),
                            Value = ReadRequiredInt(factorElement, "FactorValue", factorContext)
                        });
                    }
                }

                buckets.Add(new MapObjectBucket
                {
                    ObjectId = objectId,
                    ObjectCount = objectElements.Count,
                    Factors = factors
                });
            }

            if (buckets.Count != bucketCount)
            {
                throw new InvalidOperationException($"{context} declares ObjectBucketCount={bucketCount}, but contains {buckets.Count} <ObjectBucket> rows.");
            }

            groups.Add(new MapObjectGroup
            {
                MapId = mapId,
                Buckets = buckets
            });
        }

        // A table with no children, or with children not named MapGroup, is rejected here.
        if (groups.Count == 0)
        {
            throw new InvalidOperationException("MapObject.xml does not contain any <MapGroup> rows.");
        }

        return groups;
    }

    /// <summary>
    /// Reads the direct child's concatenated text. NumberStyles.Integer allows surrounding
    /// whitespace and a leading sign, so " -5 " parses to -5, while "1,000" or "2.0" throws.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Only the first column of each row is read and converted to int, and the set collapses
    /// duplicate values.
    /// </summary>
    private static HashSet<int> ReadIntSet(SqlConnection connection, string sql)
    {
        using var command = new SqlCommand(sql, connection);
        using var reader = command.ExecuteReader();
        var values = new HashSet<int>();
        while (reader.Read())
        {
            values.Add(Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture));
        }

        return values;
    }

    private sealed class MapObjectGroup
    {
        public required int MapId { get; init; }
        public List<MapObjectBucket> Buckets { get; init; } = [];
    }

    private sealed class MapObjectBucket
    {
        public required int ObjectId { get; init; }
        public required int ObjectCount { get; init; }
        public List<MapObjectFactor> Factors { get; init; } = [];
    }

    private sealed class MapObjectFactor
    {
        public required int OpenType { get; init; }
        public required int Count { get; init; }
        public required int Value { get; init; }
    }
}
