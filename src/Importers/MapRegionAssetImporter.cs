/*
 * Reads a MapRegionTable XML file into per-map groups of region rows, then reports counts,
 * compares them with the database, or writes them to Asset.MapRegionList and Asset.MapRegion. All
 * three public entry points start with LoadMapRegionGroups, which checks the whole file and throws
 * on the first bad group or row before any database work. The import runs in one SQL transaction.
 * It requires every map id to exist in Asset.Map and refuses to run if MapRegionList already holds
 * repeated MapIds. Then, for each group, it updates or inserts the list row, deletes that list's
 * regions and inserts fresh ones. The two other XML files are only counted, and a missing one
 * counts as zero.
 */
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

/// <summary>
/// Imports map region data from MapRegion.xml into the split
/// database shape: Asset.MapRegionList (one row per map) + Asset.MapRegion (one row per region).
/// </summary>
public static class MapRegionAssetImporter
{
    /// <summary>
    /// Touches no database: counts come only from the parsed groups and from element counts in the
    /// other two files. A bad MapRegion.xml throws the same errors an import would.
    /// </summary>
    public static MapRegionAssetImportSummary ValidateXml(
        string mapRegionXmlPath,
        string mapBuffRegionXmlPath,
        string mapLimitEvoXmlPath)
    {
        var groups = LoadMapRegionGroups(mapRegionXmlPath);

        return new MapRegionAssetImportSummary
        {
            MapGroupCount = groups.Count,
            RegionCount = groups.Sum(x => x.Regions.Count),
            DistinctMapCount = groups.Select(x => x.MapId).Distinct().Count(),
            BuffRegionCount = CountElements(mapBuffRegionXmlPath, "BuffRegion"),
            LimitEvoRegionCount = CountElements(mapLimitEvoXmlPath, "LimitEvoRegion")
        };
    }

    /// <summary>
    /// Read-only comparison made without a transaction. MissingAssetMapCount counts distinct map
    /// ids. Example: groups for maps 1, 2 and 7 against an Asset.Map holding 1 and 2 gives 1.
    /// </summary>
    public static MapRegionAssetImportSummary AssessDatabase(
        string connectionString,
        string mapRegionXmlPath,
        string mapBuffRegionXmlPath,
        string mapLimitEvoXmlPath)
    {
        var groups = LoadMapRegionGroups(mapRegionXmlPath);

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        var assetMapIds = ReadIntSet(connection, "SELECT [MapId] FROM [Asset].[Map];");
        return new MapRegionAssetImportSummary
        {
            MapGroupCount = groups.Count,
            RegionCount = groups.Sum(x => x.Regions.Count),
            DistinctMapCount = groups.Select(x => x.MapId).Distinct().Count(),
            MissingAssetMapCount = groups.Select(x => x.MapId).Distinct().Count(x => !assetMapIds.Contains(x)),
            CurrentMapRegionListCount = ExecuteScalarInt(connection, "SELECT COUNT(*) FROM [Asset].[MapRegionList];"),
            CurrentMapRegionCount = ExecuteScalarInt(connection, "SELECT COUNT(*) FROM [Asset].[MapRegion];"),
            BuffRegionCount = CountElements(mapBuffRegionXmlPath, "BuffRegion"),
            LimitEvoRegionCount = CountElements(mapLimitEvoXmlPath, "LimitEvoRegion")
        };
    }

    /// <summary>
    /// Merge-replace per map. A map present in the XML gets its list row's Name refreshed, or the
    /// row created, and all its regions replaced. List rows and regions of maps absent from the XML
    /// are left as they are. Any exception rolls the whole transaction back and is rethrown.
    /// </summary>
    public static MapRegionAssetImportSummary ImportMergeReplace(
        string connectionString,
        string mapRegionXmlPath,
        string mapBuffRegionXmlPath,
        string mapLimitEvoXmlPath)
    {
        var groups = LoadMapRegionGroups(mapRegionXmlPath);

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        using var transaction = connection.BeginTransaction();
        try
        {
            // Read inside the transaction; the names are already cut to 200 characters to match
            // the VarChar(200) Name parameter.
            var mapNames = ReadMapNames(connection, transaction);
            var missingAssetMapCount = groups.Select(x => x.MapId).Distinct().Count(x => !mapNames.ContainsKey(x));
            // The import stops on even one unknown map id. Without this check,
            // mapNames[group.MapId] in the loop would throw partway through.
            if (missingAssetMapCount > 0)
            {
                throw new InvalidOperationException(
                    $"MapRegion.xml contains {missingAssetMapCount} map ids that do not exist in Asset.Map. " +
                    "Import MapList first or fix the missing maps before importing MapRegion.");
            }

            // Must run before the loop. TryGetMapRegionListId uses ExecuteScalar, which returns
            // only the first matching row, so repeated MapIds would leave the other list rows and
            // their regions untouched.
            EnsureNoDuplicateMapRegionLists(connection, transaction);

            // Taken before any change, so the summary reports the starting state.
            var currentMapRegionListCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[MapRegionList];");
            var currentMapRegionCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[MapRegion];");
            var updatedMapRegionListCount = 0;
            var insertedMapRegionListCount = 0;
            var deletedMapRegionCount = 0;
            var insertedMapRegionCount = 0;

            foreach (var group in groups)
            {
                var mapRegionListId = TryGetMapRegionListId(connection, transaction, group.MapId);
                var name = mapNames[group.MapId];
                if (mapRegionListId.HasValue)
                {
                    ExecuteNonQuery(
                        connection,
                        transaction,
                        "UPDATE [Asset].[MapRegionList] SET [Name] = @Name WHERE [Id] = @Id;",
                        new SqlParameter("@Name", SqlDbType.VarChar, 200) { Value = name },
                        new SqlParameter("@Id", SqlDbType.BigInt) { Value = mapRegionListId.Value });
                    updatedMapRegionListCount++;
                }
                else
                {
                    mapRegionListId = InsertMapRegionList(connection, transaction, group.MapId, name);
                    insertedMapRegionListCount++;
                }

                // Runs for both updated and newly inserted lists; for a new list it deletes
                // nothing and adds 0. Replacing every row, rather than matching them, keeps Index
                // contiguous from 0 in file order.
                deletedMapRegionCount += ExecuteNonQuery(
                    connection,
                    transaction,
                    "DELETE FROM [Asset].[MapRegion] WHERE [MapRegionListId] = @MapRegionListId;",
                    new SqlParameter("@MapRegionListId", SqlDbType.BigInt) { Value = mapRegionListId.Value });

                insertedMapRegionCount += InsertRegions(connection, transaction, mapRegionListId.Value, group.Regions);
            }

            // Counted before the commit, so a malformed client-only file fails the import and
            // rolls it back instead of failing after the data is saved.
            var buffRegionCount = CountElements(mapBuffRegionXmlPath, "BuffRegion");
            var limitEvoRegionCount = CountElements(mapLimitEvoXmlPath, "LimitEvoRegion");
            transaction.Commit();

            return new MapRegionAssetImportSummary
            {
                MapGroupCount = groups.Count,
                RegionCount = groups.Sum(x => x.Regions.Count),
                DistinctMapCount = groups.Select(x => x.MapId).Distinct().Count(),
                MissingAssetMapCount = missingAssetMapCount,
                CurrentMapRegionListCount = currentMapRegionListCount,
                CurrentMapRegionCount = currentMapRegionCount,
                UpdatedMapRegionListCount = updatedMapRegionListCount,
                InsertedMapRegionListCount = insertedMapRegionListCount,
                DeletedMapRegionCount = deletedMapRegionCount,
                InsertedMapRegionCount = insertedMapRegionCount,
                BuffRegionCount = buffRegionCount,
                LimitEvoRegionCount = limitEvoRegionCount
            };
        }
        catch
        {
            // Also reached through validation throws and XML load errors from CountElements; the
            // original exception is rethrown after the rollback.
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Parses the whole file up front and throws InvalidOperationException with a group or row
    /// context on the first problem, so callers never get a partial result. Each MapRegionGroup
    /// must declare a RegionCount equal to its Region children and contain at least one row. Every
    /// row must use the group's map id, which is taken from the first row. A map id already used by
    /// an earlier group is rejected.
    /// </summary>
    private static List<MapRegionGroupRecord> LoadMapRegionGroups(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("MapRegion.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root == null || root.Name.LocalName != "MapRegionTable")
        {
            throw new InvalidOperationException("MapRegion.xml root node must be <MapRegionTable>.");
        }

        var groups = new List<MapRegionGroupRecord>();
        // Counts from 1 so that the context strings in error messages read naturally.
        var groupIndex = 0;
        var seenMapIds = new HashSet<int>();
        foreach (var group in root.Elements("MapRegionGroup"))
        {
            groupIndex++;
            var groupContext = $"MapRegion group {groupIndex}";
            var declaredRegionCount = ReadRequiredInt(group, "RegionCount", groupContext);
            var regions = group.Elements("Region").ToList();
            if (declaredRegionCount != regions.Count)
            {
                throw new InvalidOperationException(
                    $"{groupContext} declares RegionCount={declaredRegionCount}, but contains {regions.Count} <Region> rows.");
            }

            if (regions.Count == 0)
            {
                throw new InvalidOperationException($"{groupContext} does not contain any region rows.");
            }

            var mapId = ReadRequiredInt(regions[0], "s_dwMapID", $"{groupContext} row 1");
            if (!seenMapIds.Add(mapId))
            {
                throw new InvalidOperationException($"MapRegion.xml contains duplicate MapRegionGroup entries for MapId {mapId}.");
            }

            var regionRecords = new List<MapRegionRecord>();
            for (var i = 0; i < regions.Count; i++)
            {
                var region = regions[i];
                var rowContext = $"{groupContext} row {i + 1}";
                var elementMapId = ReadRequiredInt(region, "s_dwMapID", rowContext);
                if (elementMapId != mapId)
                {
                    throw new InvalidOperationException($"{rowContext} has MapId {elementMapId}, but its group started with MapId {mapId}.");
                }

                // Index is stored as tinyint, so row positions 0 to 255 pass and a group's 257th
                // row (i = 256) throws. The map id check runs first, so a wrong id in that row is
                // reported instead.
                if (i > byte.MaxValue)
                {
                    throw new InvalidOperationException($"{rowContext} has region index {i}, which exceeds tinyint max value {byte.MaxValue}.");
                }

                var rawName = CleanName(ReadRequiredString(region, "s_szDiscript", rowContext));
                // Blank names after cleaning fall back to a generated label: map 12, row i = 3
                // gives "Map 12 Region 3". The result is then cut to 200 characters for the
                // VarChar(200) parameter.
                var name = string.IsNullOrWhiteSpace(rawName) ? $"Map {mapId} Region {i}" : rawName;
                if (name.Length > 200)
                {
                    name = name[..200];
                }

                regionRecords.Add(new MapRegionRecord
                {
                    Index = (byte)i,
                    X = ReadRequiredInt(region, "s_nCenterX", rowContext),
                    Y = ReadRequiredInt(region, "s_nCenterY", rowContext),
                    Name = name
                });
            }

            groups.Add(new MapRegionGroupRecord
            {
                MapId = mapId,
                Regions = regionRecords
            });
        }

        if (groups.Count == 0)
        {
            throw new InvalidOperationException("MapRegion.xml does not contain any <MapRegionGroup> rows.");
        }

        return groups;
    }

    /// <summary>
    /// Reuses one parameterized command for all of a map's rows and only changes the values on each
    /// pass. Returns the sum of affected-row counts.
    /// </summary>
    private static int InsertRegions(SqlConnection connection, SqlTransaction transaction, long mapRegionListId, IReadOnlyList<MapRegionRecord> regions)
    {
        const string sql = """
INSERT INTO [Asset].[MapRegion]
([Index], [X], [Y], [Name], [MapRegionListId])
VALUES
(@Index, @X, @Y, @Name, @MapRegionListId);
""";

        using var command = new SqlCommand(sql, connection, transaction);
        command.Parameters.Add("@Index", SqlDbType.TinyInt);
        command.Parameters.Add("@X", SqlDbType.Int);
        command.Parameters.Add("@Y", SqlDbType.Int);
        command.Parameters.Add("@Name", SqlDbType.VarChar, 200);
        command.Parameters.Add("@MapRegionListId", SqlDbType.BigInt);

        var inserted = 0;
        foreach (var region in regions)
        {
            command.Parameters["@Index"].Value = region.Index;
            command.Parameters["@X"].Value = region.X;
            command.Parameters["@Y"].Value = region.Y;
            command.Parameters["@Name"].Value = region.Name;
            command.Parameters["@MapRegionListId"].Value = mapRegionListId;
            inserted += command.ExecuteNonQuery();
        }

        return inserted;
    }

    /// <summary>
    /// OUTPUT INSERTED.[Id] returns the generated key in the same round trip, so the caller can use
    /// it for region rows within the same transaction.
    /// </summary>
    private static long InsertMapRegionList(SqlConnection connection, SqlTransaction transaction, int mapId, string name)
    {
        const string sql = """
INSERT INTO [Asset].[MapRegionList]
([MapId], [Name])
OUTPUT INSERTED.[Id]
VALUES
(@MapId, @Name);
""";

        using var command = new SqlCommand(sql, connection, transaction);
        command.Parameters.Add("@MapId", SqlDbType.Int).Value = mapId;
        command.Parameters.Add("@Name", SqlDbType.VarChar, 200).Value = name;

        var result = command.ExecuteScalar();
        return Convert.ToInt64(result, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// ExecuteScalar returns null when no row matches, which becomes a null result here and sends
    /// the caller to the insert branch.
    /// </summary>
    private static long? TryGetMapRegionListId(SqlConnection connection, SqlTransaction transaction, int mapId)
    {
        const string sql = "SELECT [Id] FROM [Asset].[MapRegionList] WHERE [MapId] = @MapId;";

        using var command = new SqlCommand(sql, connection, transaction);
        command.Parameters.Add("@MapId", SqlDbType.Int).Value = mapId;

        var result = command.ExecuteScalar();
        return result == null ? null : Convert.ToInt64(result, CultureInfo.InvariantCulture);
    }

    private static Dictionary<int, string> ReadMapNames(SqlConnection connection, SqlTransaction transaction)
    {
        const string sql = "SELECT [MapId], [Name] FROM [Asset].[Map];";
        using var command = new SqlCommand(sql, connection, transaction);
        using var reader = command.ExecuteReader();

        var result = new Dictionary<int, string>();
        while (reader.Read())
        {
            // A NULL Name becomes an empty string, because Convert.ToString of DBNull returns
            // empty. A later row with the same MapId overwrites an earlier one.
            var name = Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture) ?? string.Empty;
            result[reader.GetInt32(0)] = name.Length <= 200 ? name : name[..200];
        }
        return result;
    }

    /// <summary>
    /// Counts MapIds that appear more than once, not surplus rows. Example: three rows for map 5
    /// and two for map 9 give 2.
    /// </summary>
    private static void EnsureNoDuplicateMapRegionLists(SqlConnection connection, SqlTransaction transaction)
    {
        const string sql = """
SELECT COUNT(*)
FROM
(
    SELECT [MapId]
    FROM [Asset].[MapRegionList]
    GROUP BY [MapId]
    HAVING COUNT(*) > 1
) AS DuplicateMapIds;
""";

        var duplicateMapIdCount = ExecuteScalarInt(connection, transaction, sql);
        if (duplicateMapIdCount > 0)
        {
            throw new InvalidOperationException(
                $"Asset.MapRegionList contains {duplicateMapIdCount} duplicate MapId entries. " +
                "Clean those duplicates before importing MapRegion.");
        }
    }

    /// <summary>
    /// Cuts the text at any "&lt;CRowsetHelper" marker, matched case-insensitively. It then stops
    /// at the first character outside printable ASCII 0x20–0x7E, so a tab, newline or accented
    /// letter ends the name there. Because those characters already end the loop, the split only
    /// collapses runs of spaces. Example: "  North   Gate" followed by é becomes "North Gate".
    /// </summary>
    private static string CleanName(string value)
    {
        var cleaned = value;
        var badNameIndex = cleaned.IndexOf("<CRowsetHelper", StringComparison.OrdinalIgnoreCase);
        if (badNameIndex >= 0)
        {
            cleaned = cleaned[..badNameIndex];
        }

        var sb = new StringBuilder();
        foreach (var c in cleaned)
        {
            if (c >= 0x20 && c <= 0x7e)
            {
                sb.Append(c);
            }
            else
            {
                break;
            }
        }

        var normalized = sb.ToString().Split([' ', '\t', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        return string.Join(" ", normalized).Trim();
    }

    /// <summary>
    /// A missing file yields 0, but an existing file that is not well-formed XML makes
    /// XDocument.Load throw. Descendants counts matching elements at any depth, not only direct
    /// children of the root.
    /// </summary>
    private static int CountElements(string xmlPath, string elementName)
    {
        if (!File.Exists(xmlPath))
        {
            return 0;
        }

        var document = XDocument.Load(xmlPath);
        return document.Descendants(elementName).Count();
    }

    /// <summary>
    /// Reads only the first child with that name. NumberStyles.Integer with the invariant culture
    /// accepts surrounding whitespace and a leading sign, but thousands separators, decimals and
    /// out-of-range values fail and throw.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element == null)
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
    /// An empty element returns an empty string rather than throwing; CleanName and the fallback
    /// label deal with that case.
    /// </summary>
    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        return element.Value;
    }

    /// <summary>
    /// Runs without a transaction and is used only by the read-only assessment. Repeated values
    /// collapse in the set.
    /// </summary>
    private static HashSet<int> ReadIntSet(SqlConnection connection, string sql)
    {
        using var command = new SqlCommand(sql, connection);
        using var reader = command.ExecuteReader();

        var result = new HashSet<int>();
        while (reader.Read())
        {
            result.Add(Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture));
        }

        return result;
    }

    /// <summary>
    /// Converts the first column of the first row, so it suits the COUNT(*) queries it is given,
    /// which always return one row.
    /// </summary>
    private static int ExecuteScalarInt(SqlConnection connection, string sql)
    {
        using var command = new SqlCommand(sql, connection);
        var result = command.ExecuteScalar();
        return Convert.ToInt32(result, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Transaction-bound overload. SqlClient rejects a command on a connection with a pending local
    /// transaction unless the command is enlisted in it, so the import path must use this overload.
    /// </summary>
    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        var result = command.ExecuteScalar();
        return Convert.ToInt32(result, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the affected-row count, which the import adds to its deleted-region total.
    /// </summary>
    private static int ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql, params SqlParameter[] parameters)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.Parameters.AddRange(parameters);
        return command.ExecuteNonQuery();
    }

    /// <summary>
    /// One parsed MapRegionGroup: its map id and its regions in file order.
    /// </summary>
    private sealed class MapRegionGroupRecord
    {
        public int MapId { get; init; }
        public List<MapRegionRecord> Regions { get; init; } = new();
    }

    /// <summary>
    /// Index is the row's zero-based position within its group, already checked to fit tinyint.
    /// </summary>
    private sealed class MapRegionRecord
    {
        public byte Index { get; init; }
        public int X { get; init; }
        public int Y { get; init; }
        public string Name { get; init; } = string.Empty;
    }
}
