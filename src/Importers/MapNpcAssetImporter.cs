/*
 * Reads an XML table of NPC-to-map placements, checks every row, and either reports counts or adds
 * the missing pairs to Asset.Npc. All three public entry points begin with LoadRecords, which
 * throws on any structural or value error and quietly skips rows whose map id exceeds int range.
 * AssessDatabase compares the parsed records with the existing Asset.Npc pairs and Asset.Map ids
 * without a transaction. ImportMerge runs the same reads inside one transaction, refuses to write
 * anything when a map id is absent from Asset.Map, inserts only unmatched pairs, and rolls back on
 * any exception. On both the XML and database sides, pairs are compared as ordinal "NpcId|MapId"
 * strings.
 */
using System.Data;
using System.Globalization;
using Microsoft.Data.SqlClient;
using System.Xml.Linq;

namespace XmlTool.Importers;

/// <summary>
/// Parses MapNpc.xml and imports Asset.Npc rows directly from the client schema
/// s_dwNpcID -> NpcId, s_dwMapID -> MapId.
/// The client file also stores the coordinates, but the
/// Asset.Npc table only has NpcId and MapId, so X/Y/R are validated and ignored.
/// </summary>
public static class MapNpcAssetImporter
{
    /// <summary>
    /// Parses only and never opens a connection, so the database-related summary fields stay at
    /// their default of zero.
    /// </summary>
    public static MapNpcAssetImportSummary ValidateXml(string xmlPath)
    {
        var parse = LoadRecords(xmlPath);
        return new MapNpcAssetImportSummary
        {
            XmlRecordCount = parse.XmlRecordCount,
            ImportableRecordCount = parse.Records.Count,
            IgnoredInvalidMapCount = parse.IgnoredInvalidMapCount,
            DistinctMapCount = parse.Records.Select(x => x.MapId).Distinct().Count(),
        };
    }

    /// <summary>
    /// Read-only comparison that leaves InsertedCount at zero.
    /// </summary>
    public static MapNpcAssetImportSummary AssessDatabase(string connectionString, string xmlPath)
    {
        var parse = LoadRecords(xmlPath);
        var records = parse.Records;

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        var existingNpcKeys = ReadNpcKeys(connection);
        var assetMapIds = ReadIntSet(connection, "SELECT [MapId] FROM [Asset].[Map];");
        // A record matches only when its exact NpcId|MapId pair exists, so an NPC already stored
        // under a different map still counts as missing.
        var existingRowCount = records.Count(x => existingNpcKeys.Contains(x.Key));

        // MissingAssetMapCount counts distinct map ids, not rows: for example, 10 records spread
        // over maps 1, 2 and 3, with only map 1 in Asset.Map, give 2. CurrentNpcCount is the whole
        // table, including rows that are not in the XML.
        return new MapNpcAssetImportSummary
        {
            XmlRecordCount = parse.XmlRecordCount,
            ImportableRecordCount = records.Count,
            IgnoredInvalidMapCount = parse.IgnoredInvalidMapCount,
            DistinctMapCount = records.Select(x => x.MapId).Distinct().Count(),
            CurrentNpcCount = ExecuteScalarInt(connection, "SELECT COUNT(*) FROM [Asset].[Npc];"),
            ExistingMatchCount = existingRowCount,
            MissingNpcCount = records.Count - existingRowCount,
            MissingAssetMapCount = records.Select(x => x.MapId).Distinct().Count(x => !assetMapIds.Contains(x)),
        };
    }

    public static MapNpcAssetImportSummary ImportMerge(string connectionString, string xmlPath)
    {
        var parse = LoadRecords(xmlPath);
        var records = parse.Records;

        using var connection = new SqlConnection(connectionString);
        connection.Open();
        // The key snapshot, the map check and the inserts all use this transaction, so they commit
        // together or not at all.
        using var transaction = connection.BeginTransaction();

        try
        {
            var existingNpcKeys = ReadNpcKeys(connection, transaction);
            var assetMapIds = ReadIntSet(connection, transaction, "SELECT [MapId] FROM [Asset].[Map];");
            var missingAssetMapCount = records.Select(x => x.MapId).Distinct().Count(x => !assetMapIds.Contains(x));

            // This check runs before any insert, so a missing map leaves the table untouched.
            if (missingAssetMapCount > 0)
            {
                throw new InvalidOperationException(
                    $"MapNpc.xml contains {missingAssetMapCount} map ids that do not exist in Asset.Map. Import MapList first or fix the missing maps before importing MapNpc.");
            }

            // LoadRecords has already rejected duplicate pairs, so each missing pair is inserted
            // exactly once.
            var missing = records.Where(x => !existingNpcKeys.Contains(x.Key)).ToList();
            // The count is read before inserting, so the summary reports the table size as it was
            // before this import.
            var currentCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[Npc];");

            InsertRecords(connection, transaction, missing);
            transaction.Commit();

            return new MapNpcAssetImportSummary
            {
                XmlRecordCount = parse.XmlRecordCount,
                ImportableRecordCount = records.Count,
                IgnoredInvalidMapCount = parse.IgnoredInvalidMapCount,
                DistinctMapCount = records.Select(x => x.MapId).Distinct().Count(),
                CurrentNpcCount = currentCount,
                ExistingMatchCount = records.Count - missing.Count,
                MissingNpcCount = missing.Count,
                MissingAssetMapCount = missingAssetMapCount,
                InsertedCount = missing.Count,
            };
        }
        catch
        {
            // Covers every failure, including the missing-map exception above and any insert
            // error, and rethrows the original exception.
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Throws on a missing file, a wrong root, a missing Npcs node, any unparsable or out-of-range
    /// field, a non-positive NPC id, a negative map id, a duplicate pair, a count mismatch, or an
    /// empty result.
    /// </summary>
    private static MapNpcParseResult LoadRecords(string xmlPath)
    {
        if (!File.Exists(xmlPath))
            throw new FileNotFoundException("MapNpc.xml not found.", xmlPath);

        var doc = XDocument.Load(xmlPath);
        var root = doc.Root;
        if (root == null || root.Name.LocalName != "MapNpcTable")
            throw new InvalidOperationException("MapNpc.xml root node must be <MapNpcTable>.");

        var npcsElement = root.Element("Npcs");
        if (npcsElement == null)
            throw new InvalidOperationException("MapNpc.xml is missing the <Npcs> node.");

        // The declared count is read from a Count child element of the root, not from an
        // attribute.
        var declaredCount = ReadRequiredInt(root, "Count", "MapNpc.xml header");
        var records = new List<MapNpcRecord>();
        var seenKeys = new HashSet<string>(StringComparer.Ordinal);
        var ignoredInvalidMapCount = 0;
        var actualCount = 0;

        foreach (var row in npcsElement.Elements("MapNpc"))
        {
            // The counter includes rows that are later skipped, because it is checked against the
            // declared count.
            actualCount++;
            var recordContext = $"MapNpc row {actualCount}";

            var npcId = ReadRequiredInt(row, "s_dwNpcID", recordContext);
            // The map id is read as a long so that a value above int.MaxValue, such as 3000000000,
            // can be counted and skipped instead of failing the int range check.
            var mapId = ReadRequiredLong(row, "s_dwMapID", recordContext);
            var x = ReadRequiredInt(row, "s_nInitPosX", recordContext);
            var y = ReadRequiredInt(row, "s_nInitPosY", recordContext);
            // The rotation is parsed only to confirm that it is a valid float, and is then
            // discarded.
            _ = ReadRequiredFloat(row, "s_fRotation", recordContext);

            // Only values above int.MaxValue are skipped and counted. Negative values pass this
            // point and are rejected further down as errors.
            if (mapId > int.MaxValue)
            {
                ignoredInvalidMapCount++;
                continue;
            }

            var normalizedMapId = (int)mapId;
            // The NPC id must be positive, while a map id of zero is accepted.
            if (npcId <= 0)
                throw new InvalidOperationException($"{recordContext} has invalid NPC id in 's_dwNpcID': '{npcId}'.");
            if (normalizedMapId < 0)
                throw new InvalidOperationException($"{recordContext} has invalid map id in 's_dwMapID': '{normalizedMapId}'.");

            var record = new MapNpcRecord
            {
                NpcId = npcId,
                MapId = normalizedMapId,
                X = x,
                Y = y,
            };

            // Duplicate pairs are an error, not silently merged. The same NPC on two different
            // maps produces distinct keys and is allowed.
            if (!seenKeys.Add(record.Key))
                throw new InvalidOperationException($"{recordContext} duplicates NPC/map key '{record.Key}'.");

            records.Add(record);
        }

        // Checked after the loop, so a row dropped for its map id still counts toward the declared
        // total.
        if (actualCount != declaredCount)
            throw new InvalidOperationException($"MapNpc.xml declares Count={declaredCount}, but contains {actualCount} <MapNpc> rows.");
        // This throws when every row was skipped, so callers always receive at least one record.
        if (records.Count == 0)
            throw new InvalidOperationException("MapNpc.xml does not contain any importable NPC rows.");

        return new MapNpcParseResult
        {
            XmlRecordCount = actualCount,
            IgnoredInvalidMapCount = ignoredInvalidMapCount,
            Records = records,
        };
    }

    /// <summary>
    /// One parameterised command is reused, and its values are reassigned for each record, giving
    /// one round trip per row. An empty list executes nothing.
    /// </summary>
    private static void InsertRecords(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<MapNpcRecord> records)
    {
        using var command = new SqlCommand(@"
INSERT INTO [Asset].[Npc]
([NpcId], [MapId])
VALUES
(@NpcId, @MapId);", connection, transaction);

        command.Parameters.Add("@NpcId", SqlDbType.Int);
        command.Parameters.Add("@MapId", SqlDbType.Int);

        foreach (var record in records)
        {
            command.Parameters["@NpcId"].Value = record.NpcId;
            command.Parameters["@MapId"].Value = record.MapId;
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The text is parsed as a long and then narrowed, so "2147483648" parses successfully but
    /// throws here as out of range.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var value = ReadRequiredLong(parent, elementName, recordContext);
        if (value is < int.MinValue or > int.MaxValue)
            throw new InvalidOperationException($"{recordContext} has out-of-range int value in '{elementName}': '{value}'.");

        return (int)value;
    }

    private static long ReadRequiredLong(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
                      ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        // Invariant culture with NumberStyles.Integer accepts surrounding whitespace and a leading
        // sign, but not thousands separators or decimals.
        if (!long.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");

        return value;
    }

    private static float ReadRequiredFloat(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
                      ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        // NumberStyles.Float accepts a decimal point and an exponent, but not thousands
        // separators.
        if (!float.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            throw new InvalidOperationException($"{recordContext} has invalid float value in '{elementName}': '{element.Value}'.");

        return value;
    }

    /// <summary>
    /// This overload is for reads outside a transaction.
    /// </summary>
    private static HashSet<string> ReadNpcKeys(SqlConnection connection)
    {
        using var command = new SqlCommand("SELECT [NpcId], [MapId] FROM [Asset].[Npc];", connection);
        using var reader = command.ExecuteReader();
        return ReadNpcKeys(reader);
    }

    /// <summary>
    /// SqlClient requires commands on a connection with an open local transaction to carry that
    /// transaction, so the ImportMerge path uses this overload.
    /// </summary>
    private static HashSet<string> ReadNpcKeys(SqlConnection connection, SqlTransaction transaction)
    {
        using var command = new SqlCommand("SELECT [NpcId], [MapId] FROM [Asset].[Npc];", connection, transaction);
        using var reader = command.ExecuteReader();
        return ReadNpcKeys(reader);
    }

    /// <summary>
    /// The key format must stay identical to MapNpcRecord.Key, or no database row would ever match
    /// an XML record.
    /// </summary>
    private static HashSet<string> ReadNpcKeys(SqlDataReader reader)
    {
        var result = new HashSet<string>(StringComparer.Ordinal);
        while (reader.Read())
            result.Add($"{reader.GetInt32(0)}|{reader.GetInt32(1)}");

        return result;
    }

    private static HashSet<int> ReadIntSet(SqlConnection connection, string sql)
    {
        using var command = new SqlCommand(sql, connection);
        using var reader = command.ExecuteReader();
        return ReadIntSet(reader);
    }

    private static HashSet<int> ReadIntSet(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        using var reader = command.ExecuteReader();
        return ReadIntSet(reader);
    }

    /// <summary>
    /// Convert.ToInt32 accepts whatever numeric type the first column returns and stores it as int.
    /// </summary>
    private static HashSet<int> ReadIntSet(SqlDataReader reader)
    {
        var result = new HashSet<int>();
        while (reader.Read())
            result.Add(Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture));

        return result;
    }

    /// <summary>
    /// The first column of the first row is converted to int, for example a COUNT(*) result.
    /// </summary>
    private static int ExecuteScalarInt(SqlConnection connection, string sql)
    {
        using var command = new SqlCommand(sql, connection);
        var value = command.ExecuteScalar();
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        var value = command.ExecuteScalar();
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// XmlRecordCount counts every MapNpc row, including skipped ones, while Records holds only the
    /// kept rows.
    /// </summary>
    private sealed class MapNpcParseResult
    {
        public int XmlRecordCount { get; init; }
        public int IgnoredInvalidMapCount { get; init; }
        public List<MapNpcRecord> Records { get; init; } = [];
    }

    /// <summary>
    /// X and Y are kept in memory but never written to the database. Key joins the two ids with '|'
    /// for set lookups.
    /// </summary>
    private sealed class MapNpcRecord
    {
        public int NpcId { get; init; }
        public int MapId { get; init; }
        public int X { get; init; }
        public int Y { get; init; }
        public string Key => $"{NpcId}|{MapId}";
    }
}

/// <summary>
/// Shared result of all three entry points. Fields that an entry point does not set stay zero, so
/// InsertedCount is nonzero only after ImportMerge.
/// </summary>
public sealed class MapNpcAssetImportSummary
{
    public int XmlRecordCount { get; init; }
    public int ImportableRecordCount { get; init; }
    public int IgnoredInvalidMapCount { get; init; }
    public int DistinctMapCount { get; init; }
    public int CurrentNpcCount { get; init; }
    public int ExistingMatchCount { get; init; }
    public int MissingNpcCount { get; init; }
    public int MissingAssetMapCount { get; init; }
    public int InsertedCount { get; init; }
}
