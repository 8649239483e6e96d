/*
 * Reads portal rows from a MapPortal XML file and either reports on them or syncs them into the
 * [Asset].[Portal] table. Each of the three public entry points first calls LoadRecords, then
 * GetImportableRecords, which drops portals whose destination map id is not positive. ValidateXml
 * only inspects the file, and AssessDatabase adds read-only counts against Asset.Map and
 * Asset.Portal. ImportSync rejects duplicate ids and unknown destination maps, then in one
 * transaction updates portals whose ids already exist and inserts the rest under their XML ids.
 * Table rows whose ids do not appear in the XML are never deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public static class MapPortalAssetImporter
{
    /// <summary>
    /// Opens no database connection, so none of the database-derived summary properties are
    /// assigned here.
    /// </summary>
    public static MapPortalAssetImportSummary ValidateXml(string xmlPath)
    {
        var records = LoadRecords(xmlPath, out var groupCount, out var countMismatchGroupCount);
        var importableRecords = GetImportableRecords(records);

        // Source maps are counted over every parsed row, while destination maps are counted only
        // over importable rows, so a row with destination 0 still adds its source map.
        return new MapPortalAssetImportSummary
        {
            PortalGroupCount = groupCount,
            XmlPortalCount = records.Count,
            DuplicatePortalIdCount = CountDuplicatePortalIds(records),
            PortalCountMismatchGroupCount = countMismatchGroupCount,
            DistinctSourceMapCount = records.Select(x => x.SourceMapId).Distinct().Count(),
            DistinctDestinationMapCount = importableRecords.Select(x => x.DestinationMapId).Distinct().Count(),
            LocalPortalCount = importableRecords.Count(x => x.IsLocal),
            IgnoredInvalidDestinationPortalCount = records.Count - importableRecords.Count
        };
    }

    /// <summary>
    /// Writes nothing and does not reject duplicate ids; they are only reported through
    /// DuplicatePortalIdCount.
    /// </summary>
    public static MapPortalAssetImportSummary AssessDatabase(string connectionString, string xmlPath)
    {
        var records = LoadRecords(xmlPath, out var groupCount, out var countMismatchGroupCount);
        var importableRecords = GetImportableRecords(records);
        using var connection = new SqlConnection(connectionString);
        connection.Open();

        var assetMapIds = ReadIntSet(connection, "SELECT [MapId] FROM [Asset].[Map];");
        var existingPortalIds = ReadIntSet(connection, "SELECT [Id] FROM [Asset].[Portal];");
        var currentPortalCount = CountTable(connection, "[Asset].[Portal]");

        // PreservedDbOnlyPortalCount subtracts the table ids that appear among importable rows,
        // e.g. 120 table rows of which 100 ids occur in the XML gives 20.
        return new MapPortalAssetImportSummary
        {
            PortalGroupCount = groupCount,
            XmlPortalCount = records.Count,
            DuplicatePortalIdCount = CountDuplicatePortalIds(records),
            PortalCountMismatchGroupCount = countMismatchGroupCount,
            DistinctSourceMapCount = records.Select(x => x.SourceMapId).Distinct().Count(),
            DistinctDestinationMapCount = importableRecords.Select(x => x.DestinationMapId).Distinct().Count(),
            LocalPortalCount = importableRecords.Count(x => x.IsLocal),
            IgnoredInvalidDestinationPortalCount = records.Count - importableRecords.Count,
            MissingAssetMapCount = importableRecords.Select(x => x.DestinationMapId).Distinct().Count(x => !assetMapIds.Contains(x)),
            CurrentPortalCount = currentPortalCount,
            ExistingXmlPortalCount = importableRecords.Count(x => existingPortalIds.Contains(x.Id)),
            MissingXmlPortalCount = importableRecords.Count(x => !existingPortalIds.Contains(x.Id)),
            PreservedDbOnlyPortalCount = currentPortalCount - existingPortalIds.Count(x => importableRecords.Any(y => y.Id == x))
        };
    }

    /// <summary>
    /// Both validation checks run before the transaction opens, so a duplicate id or a missing map
    /// throws with nothing written.
    /// </summary>
    public static MapPortalAssetImportSummary ImportSync(string connectionString, string xmlPath)
    {
        var records = LoadRecords(xmlPath, out var groupCount, out var countMismatchGroupCount);
        var importableRecords = GetImportableRecords(records);

        var duplicatePortalIdCount = CountDuplicatePortalIds(records);
        // Duplicates are counted over all parsed rows, including rows later ignored for a
        // non-positive destination.
        if (duplicatePortalIdCount > 0)
        {
            throw new InvalidOperationException($"MapPortal.xml contains duplicate s_dwPortalID values. Import cannot safely sync duplicate primary keys.");
        }

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        var assetMapIds = ReadIntSet(connection, "SELECT [MapId] FROM [Asset].[Map];");
        var missingMapIds = importableRecords
            .Select(x => x.DestinationMapId)
            .Distinct()
            .Where(x => !assetMapIds.Contains(x))
            .ToList();
        if (missingMapIds.Count > 0)
        {
            throw new InvalidOperationException($"MapPortal.xml references {missingMapIds.Count} maps missing from Asset.Map. Import MapList first. First missing map: {missingMapIds[0]}.");
        }

        // These reads run before BeginTransaction because SqlClient refuses to execute a command
        // without a transaction once the connection holds a pending local transaction.
        var existingPortalIds = ReadIntSet(connection, "SELECT [Id] FROM [Asset].[Portal];");
        var currentPortalCount = CountTable(connection, "[Asset].[Portal]");
        var existingPortalCount = importableRecords.Count(x => existingPortalIds.Contains(x.Id));
        var missingPortalCount = importableRecords.Count - existingPortalCount;
        // Because the sync never deletes, every table row whose id the XML does not match stays in
        // place, e.g. 120 rows with 100 matched ids leaves 20.
        var preservedDbOnlyPortalCount = currentPortalCount - existingPortalCount;

        using var transaction = connection.BeginTransaction();
        try
        {
            // Updates run before inserts, and both rely on the existingPortalIds snapshot, so a
            // row inserted here is never also counted as updated.
            var updatedPortalCount = UpdateExistingPortals(connection, transaction, importableRecords, existingPortalIds);
            var insertedPortalCount = InsertMissingPortals(connection, transaction, importableRecords.Where(x => !existingPortalIds.Contains(x.Id)).ToList());
            transaction.Commit();

            return new MapPortalAssetImportSummary
            {
                PortalGroupCount = groupCount,
                XmlPortalCount = records.Count,
                DuplicatePortalIdCount = duplicatePortalIdCount,
                PortalCountMismatchGroupCount = countMismatchGroupCount,
                DistinctSourceMapCount = records.Select(x => x.SourceMapId).Distinct().Count(),
                DistinctDestinationMapCount = importableRecords.Select(x => x.DestinationMapId).Distinct().Count(),
                LocalPortalCount = importableRecords.Count(x => x.IsLocal),
                IgnoredInvalidDestinationPortalCount = records.Count - importableRecords.Count,
                CurrentPortalCount = currentPortalCount,
                ExistingXmlPortalCount = existingPortalCount,
                MissingXmlPortalCount = missingPortalCount,
                PreservedDbOnlyPortalCount = preservedDbOnlyPortalCount,
                UpdatedPortalCount = updatedPortalCount,
                InsertedPortalCount = insertedPortalCount
            };
        }
        catch
        {
            // IDENTITY_INSERT is a session setting, so it is switched off explicitly before the
            // rollback.
            TryDisableIdentityInsert(connection, transaction);
            transaction.Rollback();
            throw;
        }
    }

    private sealed class MapPortalRecord
    {
        public int Id { get; init; }
        public int Type { get; init; }
        public int SourceMapId { get; init; }
        public int DestinationMapId { get; init; }
        public int DestinationX { get; init; }
        public int DestinationY { get; init; }
        public int NpcId { get; init; }
        public int PortalIndex { get; init; }
        /// <summary>
        /// True when the source and destination map ids are equal, e.g. 10 to 10.
        /// </summary>
        public bool IsLocal { get; init; }
    }

    /// <summary>
    /// Keeps only rows with a destination map id above zero, e.g. 10 rows with 2 at destination 0
    /// give 8 importable rows and an ignored count of 2.
    /// </summary>
    private static List<MapPortalRecord> GetImportableRecords(IReadOnlyList<MapPortalRecord> records)
    {
        return records.Where(x => x.DestinationMapId > 0).ToList();
    }

    /// <summary>
    /// Throws on a missing file, a wrong root, any missing or non-integer field, a non-positive
    /// portal id, or a file with no Portal elements at all. A PortalCount that disagrees with the
    /// actual number of Portal children is only counted, not rejected.
    /// </summary>
    private static List<MapPortalRecord> LoadRecords(string xmlPath, out int groupCount, out int countMismatchGroupCount)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("MapPortal.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        // Only the local name is compared, so a namespaced root still passes.
        if (root == null || root.Name.LocalName != "MapPortalTable")
        {
            throw new InvalidOperationException("MapPortal.xml root node must be <MapPortalTable>.");
        }

        var records = new List<MapPortalRecord>();
        groupCount = 0;
        countMismatchGroupCount = 0;

        foreach (var group in root.Elements("PortalGroup"))
        {
            groupCount++;
            var expectedCount = ReadRequiredInt(group, "PortalCount", $"MapPortal group {groupCount}");
            var portalElements = group.Elements("Portal").ToList();
            if (expectedCount != portalElements.Count)
            {
                countMismatchGroupCount++;
            }

            var portalOrdinal = 0;
            foreach (var portal in portalElements)
            {
                portalOrdinal++;
                // Group and portal numbers are 1-based and appear in every error message, e.g.
                // "MapPortal group 3, portal 2".
                var context = $"MapPortal group {groupCount}, portal {portalOrdinal}";
                var id = ReadRequiredInt(portal, "s_dwPortalID", context);
                var type = ReadRequiredInt(portal, "s_dwPortalType", context);
                var sourceMapId = ReadRequiredInt(portal, "s_dwSrcMapID", context);
                var destinationMapId = ReadRequiredInt(portal, "s_dwDestMapID", context);
                var destinationX = ReadRequiredInt(portal, "s_nDestTargetX", context);
                var destinationY = ReadRequiredInt(portal, "s_nDestTargetY", context);
                var npcId = ReadRequiredInt(portal, "s_dwUniqObjectID", context);
                var portalIndex = ReadRequiredInt(portal, "s_nPortalKindIndex", context);
                _ = ReadRequiredInt(portal, "s_dwPortalType", context);
                // These fields are read only so that a missing or malformed value fails the load;
                // their values are discarded.
                _ = ReadRequiredInt(portal, "s_nSrcTargetX", context);
                _ = ReadRequiredInt(portal, "s_nSrcTargetY", context);
                _ = ReadRequiredInt(portal, "s_nSrcRadius", context);
                _ = ReadRequiredInt(portal, "s_nDestRadius", context);
                _ = ReadRequiredInt(portal, "s_ePortalType", context);
                _ = ReadRequiredInt(portal, "s_nViewTargetX", context);
                _ = ReadRequiredInt(portal, "s_nViewTargetY", context);

                // The id check comes after all field reads, so a malformed field is reported
                // before a bad id.
                if (id <= 0)
                {
                    throw new InvalidOperationException($"{context} has invalid portal id '{id}'.");
                }

                records.Add(new MapPortalRecord
                {
                    Id = id,
                    Type = type,
                    SourceMapId = sourceMapId,
                    DestinationMapId = destinationMapId,
                    DestinationX = destinationX,
                    DestinationY = destinationY,
                    NpcId = npcId,
                    PortalIndex = portalIndex,
                    IsLocal = sourceMapId == destinationMapId
                });
            }
        }

        if (records.Count == 0)
        {
            throw new InvalidOperationException("MapPortal.xml does not contain any portal rows.");
        }

        return records;
    }

    /// <summary>
    /// One command and one parameter set are reused and rebound per record. The result sums the row
    /// counts each UPDATE reports, so an id removed since the snapshot adds zero.
    /// </summary>
    private static int UpdateExistingPortals(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<MapPortalRecord> records, HashSet<int> existingPortalIds)
    {
        using var command = new SqlCommand("""
UPDATE [Asset].[Portal]
SET [DestinationMapId] = @DestinationMapId,
    [DestinationX] = @DestinationX,
    [DestinationY] = @DestinationY,
    [PortalIndex] = @PortalIndex,
    [NpcId] = @NpcId,
    [Type] = @Type,
    [IsLocal] = @IsLocal
WHERE [Id] = @Id;
""", connection, transaction);

        AddPortalParameters(command);
        var affected = 0;
        foreach (var record in records.Where(x => existingPortalIds.Contains(x.Id)))
        {
            BindPortalParameters(command, record);
            affected += command.ExecuteNonQuery();
        }

        return affected;
    }

    /// <summary>
    /// Callers pass only rows whose ids were absent from the table, and an empty list returns
    /// before IDENTITY_INSERT is touched.
    /// </summary>
    private static int InsertMissingPortals(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<MapPortalRecord> records)
    {
        if (records.Count == 0)
        {
            return 0;
        }

        // Lets the INSERT supply explicit Id values, so rows keep their XML portal ids instead of
        // generated ones.
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Portal] ON;");
        using var command = new SqlCommand("""
INSERT INTO [Asset].[Portal]
([Id], [DestinationMapId], [DestinationX], [DestinationY], [PortalIndex], [NpcId], [Type], [IsLocal])
VALUES
(@Id, @DestinationMapId, @DestinationX, @DestinationY, @PortalIndex, @NpcId, @Type, @IsLocal);
""", connection, transaction);

        AddPortalParameters(command);
        var affected = 0;
        foreach (var record in records)
        {
            BindPortalParameters(command, record);
            affected += command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Portal] OFF;");
        // RESEED with no value raises the identity seed to the current maximum Id when that is
        // higher, so later generated ids start after the explicitly inserted ones.
        ExecuteNonQuery(connection, transaction, "DBCC CHECKIDENT(N'[Asset].[Portal]', RESEED);");
        return affected;
    }

    /// <summary>
    /// Declares the parameters once per command; BindPortalParameters then only sets values, and
    /// both must use the same names as the SQL text.
    /// </summary>
    private static void AddPortalParameters(SqlCommand command)
    {
        command.Parameters.Add("@Id", SqlDbType.Int);
        command.Parameters.Add("@DestinationMapId", SqlDbType.Int);
        command.Parameters.Add("@DestinationX", SqlDbType.Int);
        command.Parameters.Add("@DestinationY", SqlDbType.Int);
        command.Parameters.Add("@PortalIndex", SqlDbType.Int);
        command.Parameters.Add("@NpcId", SqlDbType.Int);
        command.Parameters.Add("@Type", SqlDbType.Int);
        command.Parameters.Add("@IsLocal", SqlDbType.Bit);
    }

    private static void BindPortalParameters(SqlCommand command, MapPortalRecord record)
    {
        command.Parameters["@Id"].Value = record.Id;
        command.Parameters["@DestinationMapId"].Value = record.DestinationMapId;
        command.Parameters["@DestinationX"].Value = record.DestinationX;
        command.Parameters["@DestinationY"].Value = record.DestinationY;
        command.Parameters["@PortalIndex"].Value = record.PortalIndex;
        command.Parameters["@NpcId"].Value = record.NpcId;
        command.Parameters["@Type"].Value = record.Type;
        command.Parameters["@IsLocal"].Value = record.IsLocal;
    }

    /// <summary>
    /// Counts surplus rows, not distinct ids: ids 5,5,5,7,7,9 group as 5 three times and 7 twice,
    /// giving 2+1 = 3.
    /// </summary>
    private static int CountDuplicatePortalIds(IReadOnlyList<MapPortalRecord> records)
    {
        return records
            .GroupBy(x => x.Id)
            .Where(x => x.Count() > 1)
            .Sum(x => x.Count() - 1);
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // NumberStyles.Integer with the invariant culture accepts surrounding whitespace and a
        // leading sign but no thousands separators; an empty element or a value outside int range
        // fails and throws.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Reads the first column of every row into a set, so repeated values collapse. Convert.ToInt32
    /// throws if a value does not fit in int.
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

    private static int CountTable(SqlConnection connection, string tableName)
    {
        // The table name is placed into the SQL text rather than bound as a parameter, so callers
        // pass a complete bracketed name.
        using var command = new SqlCommand($"SELECT COUNT(*) FROM {tableName};", connection);
        var value = command.ExecuteScalar();
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Swallows any error so that the rollback and rethrow in ImportSync still run.
    /// </summary>
    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction)
    {
        try
        {
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Portal] OFF;");
        }
        catch
        {
            // Best-effort cleanup before rollback.
        }
    }
}
