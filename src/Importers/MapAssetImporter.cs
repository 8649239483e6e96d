/*
 * Reads a MapList.xml file into validated map records, then either only counts them or replaces
 * every row of [Asset].[Map] with them. LoadRecords does all parsing and checking, so ValidateXml
 * and ImportReplace raise the same errors for bad XML. ImportReplace runs its steps on one
 * connection and one transaction in this order: count the old rows, delete them, insert the new
 * rows with explicit Ids, reseed the identity, then commit. Any exception rolls the whole
 * replacement back and is rethrown.
 */
using System.Data;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public sealed class MapAssetImportSummary
{
    public int RecordCount { get; init; }

    public int DeletedCount { get; init; }

    public int InsertedCount { get; init; }
}

public static class MapAssetImporter
{
    /// <summary>
    /// Stops at the first invalid row, so a successful return means the whole file would pass
    /// LoadRecords.
    /// </summary>
    public static MapAssetImportSummary ValidateXml(string mapListXmlPath)
    {
        var records = LoadRecords(mapListXmlPath);
        return new MapAssetImportSummary
        {
            RecordCount = records.Count
        };
    }

    public static MapAssetImportSummary ImportReplace(string connectionString, string mapListXmlPath)
    {
        var records = LoadRecords(mapListXmlPath);
        // An empty <Maps> node is refused here, before the connection opens, so a file with no
        // rows cannot empty the table.
        if (records.Count == 0)
        {
            throw new InvalidOperationException("MapList.xml does not contain any map rows.");
        }

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        using var transaction = connection.BeginTransaction();

        try
        {
            // The count is taken inside the transaction and before the delete, so DeletedCount
            // reports the rows this transaction removes.
            var deletedCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[Map];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[Map];");
            InsertRecords(connection, transaction, records);
            // Ids run from 1 to Count, so reseeding to Count makes the next identity value Count +
            // 1; with 3 rows, the next generated Id is 4.
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[Map]', RESEED, {records.Count});");

            transaction.Commit();

            return new MapAssetImportSummary
            {
                RecordCount = records.Count,
                DeletedCount = deletedCount,
                InsertedCount = records.Count
            };
        }
        catch
        {
            // IDENTITY_INSERT may still be ON if the failure happened during the inserts, so it is
            // switched off before the rollback.
            TryDisableIdentityInsert(connection, transaction, "[Asset].[Map]");
            transaction.Rollback();
            throw;
        }
    }

    private static List<MapRecord> LoadRecords(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("MapList.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root is null || root.Name.LocalName != "MapList")
        {
            throw new InvalidOperationException("MapList.xml root node must be <MapList>.");
        }

        var mapsNode = root.Element("Maps");
        if (mapsNode is null)
        {
            throw new InvalidOperationException("MapList.xml is missing the <Maps> node.");
        }

        var records = new List<MapRecord>();
        var seenMapIds = new HashSet<int>();
        // Ids are assigned by document order, not taken from the XML, so the third <Map> element
        // always gets Id 3.
        var nextId = 1;
        var recordOrdinal = 0;
        foreach (var mapNode in mapsNode.Elements("Map"))
        {
            // The ordinal counts every <Map> element, so error messages name the element's
            // position in the file.
            recordOrdinal++;
            var recordContext = $"Map row {recordOrdinal}";

            var mapId = ReadRequiredInt(mapNode, "s_dwMapID", recordContext);
            var mapDiscript = ReadRequiredString(mapNode, "s_szMapDiscript", recordContext);
            var mapName = ReadRequiredString(mapNode, "s_cMapName", recordContext);
            var regionId = ReadRequiredInt(mapNode, "s_nMapRegionID", recordContext);

            // HashSet.Add returns false for a value already seen, which rejects the second row
            // that shares a MapId.
            if (!seenMapIds.Add(mapId))
            {
                throw new InvalidOperationException($"{recordContext} has duplicate MapId '{mapId}'.");
            }

            // The description wins unless it is empty or whitespace; a description of "  " with
            // s_cMapName "Forest" gives "Forest".
            var effectiveName = string.IsNullOrWhiteSpace(mapDiscript) ? mapName : mapDiscript;
            if (string.IsNullOrWhiteSpace(effectiveName))
            {
                throw new InvalidOperationException($"{recordContext} has empty map names in both 's_szMapDiscript' and 's_cMapName'.");
            }

            // The limit matches the 200-character @Name parameter used in InsertRecords.
            if (effectiveName.Length > 200)
            {
                throw new InvalidOperationException($"{recordContext} has Name length {effectiveName.Length}, which exceeds Asset.Map.Name max length 200.");
            }

            // RegionIndex is stored as TinyInt, so only 0 to 255 pass: 255 is kept and 256 or -1
            // throws.
            if (regionId < byte.MinValue || regionId > byte.MaxValue)
            {
                throw new InvalidOperationException($"{recordContext} has out-of-range byte value in 's_nMapRegionID': '{regionId}'.");
            }

            // The last three fields are read only after the checks above, so a row with several
            // faults reports the earlier check first.
            records.Add(new MapRecord
            {
                Id = nextId++,
                MapId = mapId,
                Name = effectiveName,
                RegionIndex = (byte)regionId,
                ResurrectionMapId = ReadRequiredInt(mapNode, "s_dwResurrectionMapID", recordContext),
                XgConsumeType = ReadRequiredInt(mapNode, "s_bXgConsumeType", recordContext),
                BattleTagUse = ReadRequiredInt(mapNode, "s_bBattleTagUse", recordContext),
                Type = 0
            });
        }

        return records;
    }

    /// <summary>
    /// Explicit Id values are accepted only while IDENTITY_INSERT is ON, which SQL Server allows
    /// for one table per session at a time. That is why the setting is turned OFF again after the
    /// loop.
    /// </summary>
    private static void InsertRecords(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<MapRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Map] ON;");

        // One command is prepared and its parameters are reused for every row, with only their
        // values changing between executions.
        using var command = new SqlCommand("""
INSERT INTO [Asset].[Map]
([Id], [MapId], [Name], [RegionIndex], [ResurrectionMapID], [XgConsumeType], [BattleTagUse], [Type])
VALUES
(@Id, @MapId, @Name, @RegionIndex, @ResurrectionMapID, @XgConsumeType, @BattleTagUse, @Type);
""", connection, transaction);

        command.Parameters.Add("@Id", SqlDbType.BigInt);
        command.Parameters.Add("@MapId", SqlDbType.Int);
        command.Parameters.Add("@Name", SqlDbType.VarChar, 200);
        command.Parameters.Add("@RegionIndex", SqlDbType.TinyInt);
        command.Parameters.Add("@ResurrectionMapID", SqlDbType.Int);
        command.Parameters.Add("@XgConsumeType", SqlDbType.Int);
        command.Parameters.Add("@BattleTagUse", SqlDbType.Int);
        command.Parameters.Add("@Type", SqlDbType.Int);

        foreach (var record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@MapId"].Value = record.MapId;
            command.Parameters["@Name"].Value = record.Name;
            command.Parameters["@RegionIndex"].Value = record.RegionIndex;
            command.Parameters["@ResurrectionMapID"].Value = record.ResurrectionMapId;
            command.Parameters["@XgConsumeType"].Value = record.XgConsumeType;
            command.Parameters["@BattleTagUse"].Value = record.BattleTagUse;
            command.Parameters["@Type"].Value = record.Type;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Map] OFF;");
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -5 " parses
        // as -5. The invariant culture keeps parsing the same on every machine locale.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // Returns the concatenated text of the element; an empty element yields an empty string
        // rather than an error.
        return element.Value;
    }

    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        var scalar = command.ExecuteScalar();
        // COUNT(*) yields an int, which Convert.ToInt32 turns into the return value.
        return Convert.ToInt32(scalar, CultureInfo.InvariantCulture);
    }

    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Any exception is swallowed so that the caller still reaches Rollback and rethrows the
    /// original error.
    /// </summary>
    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction, string tableName)
    {
        try
        {
            ExecuteNonQuery(connection, transaction, $"SET IDENTITY_INSERT {tableName} OFF;");
        }
        catch
        {
            // Best effort cleanup on failure path.
        }
    }

    private sealed class MapRecord
    {
        public long Id { get; init; }
        public int MapId { get; init; }
        public string Name { get; init; } = string.Empty;
        public byte RegionIndex { get; init; }
        public int ResurrectionMapId { get; init; }
        public int XgConsumeType { get; init; }
        public int BattleTagUse { get; init; }
        public int Type { get; init; }
    }
}
