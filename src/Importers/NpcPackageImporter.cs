/*
 * Parses an NPC XML package and reports what it holds. It can also compare that package with the
 * [Asset] tables in SQL Server, or replace each packaged NPC's shop items and portal rows there.
 * LoadPackage turns Npc.xml into validated NpcRecord objects and only counts rows in the
 * model-info and event files. CreateSummary derives the XML-side totals from those records.
 * AssessDatabase and ImportSync then add database totals through `with`. Database work keys NPCs
 * by the string "NpcId|MapId" and scopes child queries through the session temp table
 * #NpcAssetIds. Within one connection, that table must be filled before any count or delete reads
 * it.
 */
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public static class NpcPackageImporter
{
    /// <summary>
    /// Touches no database; all three files must exist and have the expected roots, or LoadPackage
    /// throws before any summary is built.
    /// </summary>
    public static NpcPackageImportSummary ValidateXml(string npcXmlPath, string modelInfoXmlPath, string npcEventXmlPath)
    {
        NpcPackageParseResult parseResult = LoadPackage(npcXmlPath, modelInfoXmlPath, npcEventXmlPath);
        return CreateSummary(parseResult);
    }

    /// <summary>
    /// Opens no transaction of its own for reads. The only write is the temp table, and that is
    /// created only when at least one packaged NPC already exists. ImportSync runs the same checks
    /// with different results, so both should change together.
    /// </summary>
    public static NpcPackageImportSummary AssessDatabase(
        string connectionString,
        string npcXmlPath,
        string modelInfoXmlPath,
        string npcEventXmlPath)
    {
        NpcPackageParseResult parseResult = LoadPackage(npcXmlPath, modelInfoXmlPath, npcEventXmlPath);

        using SqlConnection connection = new(connectionString);
        connection.Open();

        Dictionary<string, long> npcAssetIds = ReadNpcAssetIds(connection);
        HashSet<int> assetMapIds = ReadIntSet(connection, "SELECT [MapId] FROM [Asset].[Map];");
        // Only packaged NPCs already in [Asset].[Npc] are looked up. Distinct keeps the ids
        // unique, which the temp table's primary key requires.
        List<long> existingPackageNpcAssetIds = parseResult.Records
            .Where(x => npcAssetIds.ContainsKey(x.Key))
            .Select(x => npcAssetIds[x.Key])
            .Distinct()
            .ToList();
        // Skipping the query when nothing exists avoids creating #NpcAssetIds for no rows; the
        // counts then default to zero.
        NpcChildCounts existingChildren = existingPackageNpcAssetIds.Count == 0
            ? new NpcChildCounts()
            : CountExistingChildren(connection, existingPackageNpcAssetIds);
        int existingNpcCount = parseResult.Records.Count(x => npcAssetIds.ContainsKey(x.Key));

        return CreateSummary(parseResult) with
        {
            CurrentNpcCount = ExecuteScalarInt(connection, "SELECT COUNT(*) FROM [Asset].[Npc];"),
            ExistingNpcCount = existingNpcCount,
            MissingNpcCount = parseResult.Records.Count - existingNpcCount,
            MissingAssetMapCount = parseResult.Records.Select(x => x.MapId).Distinct().Count(x => !assetMapIds.Contains(x)),
            ExistingNpcItemCount = existingChildren.ItemCount,
            ExistingNpcPortalCount = existingChildren.PortalCount,
            ExistingNpcPortalAmountCount = existingChildren.PortalAmountCount,
            ExistingNpcPortalRequirementCount = existingChildren.PortalRequirementCount
        };
    }

    /// <summary>
    /// Runs every write inside one transaction, in a fixed order. Maps are checked, missing NPC
    /// rows are inserted, the temp table is filled, existing children are counted, then deleted,
    /// then the package's children are inserted. Any exception rolls back all of it.
    /// </summary>
    public static NpcPackageImportSummary ImportSync(
        string connectionString,
        string npcXmlPath,
        string modelInfoXmlPath,
        string npcEventXmlPath)
    {
        NpcPackageParseResult parseResult = LoadPackage(npcXmlPath, modelInfoXmlPath, npcEventXmlPath);

        using SqlConnection connection = new(connectionString);
        connection.Open();
        using SqlTransaction transaction = connection.BeginTransaction();

        try
        {
            HashSet<int> assetMapIds = ReadIntSet(connection, transaction, "SELECT [MapId] FROM [Asset].[Map];");
            int missingAssetMapCount = parseResult.Records.Select(x => x.MapId).Distinct().Count(x => !assetMapIds.Contains(x));

            // This check comes before any insert, so a package that names unknown maps leaves the
            // database untouched.
            if (missingAssetMapCount > 0)
            {
                throw new InvalidOperationException(
                    $"Npc.xml contains {missingAssetMapCount} map ids that do not exist in Asset.Map. Import MapList first or fix the missing maps before importing Npc.");
            }

            int currentNpcCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[Npc];");
            Dictionary<string, long> npcAssetIds = ReadNpcAssetIds(connection, transaction);

            int existingNpcCount = parseResult.Records.Count(x => npcAssetIds.ContainsKey(x.Key));
            // Adds each new identity to npcAssetIds. After this call every package key has an id,
            // which the indexer lookups below and in InsertChildren rely on.
            int insertedNpcCount = InsertMissingNpcRows(connection, transaction, parseResult.Records, npcAssetIds);

            List<long> packageNpcAssetIds = parseResult.Records
                .Select(x => npcAssetIds[x.Key])
                .Distinct()
                .ToList();
            FillTempNpcAssetIds(connection, transaction, packageNpcAssetIds);

            // Counting must happen before the delete; after it, the same joins would find nothing.
            NpcChildCounts existingChildren = CountExistingChildrenFromTemp(connection, transaction);
            // Removes all items and portal rows of the packaged NPCs, even ones the XML would
            // leave unchanged. InsertChildren then rebuilds them from the XML, so an NPC with no
            // TradeItems and no Portal ends with no child rows.
            DeleteResult deleteResult = DeleteExistingChildren(connection, transaction);
            InsertResult insertResult = InsertChildren(connection, transaction, parseResult.Records, npcAssetIds);

            transaction.Commit();

            return CreateSummary(parseResult) with
            {
                CurrentNpcCount = currentNpcCount,
                ExistingNpcCount = existingNpcCount,
                MissingNpcCount = insertedNpcCount,
                MissingAssetMapCount = missingAssetMapCount,
                ExistingNpcItemCount = existingChildren.ItemCount,
                ExistingNpcPortalCount = existingChildren.PortalCount,
                ExistingNpcPortalAmountCount = existingChildren.PortalAmountCount,
                ExistingNpcPortalRequirementCount = existingChildren.PortalRequirementCount,
                InsertedNpcCount = insertedNpcCount,
                DeletedNpcItemCount = deleteResult.ItemCount,
                DeletedNpcPortalCount = deleteResult.PortalCount,
                DeletedNpcPortalAmountCount = deleteResult.PortalAmountCount,
                DeletedNpcPortalRequirementCount = deleteResult.PortalRequirementCount,
                InsertedNpcItemCount = insertResult.ItemCount,
                InsertedNpcPortalCount = insertResult.PortalCount,
                InsertedNpcPortalAmountCount = insertResult.PortalAmountCount,
                InsertedNpcPortalRequirementCount = insertResult.PortalRequirementCount
            };
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Uses only the parsed records, so both public paths share the XML-side totals. For example,
    /// one NPC with 3 trade items and a portal whose two entries hold 1 and 3 requirements gives
    /// ShopNpcCount 1, TradeItemCount 3, PortalEntryCount 2 and PortalRequirementCount 4.
    /// </summary>
    private static NpcPackageImportSummary CreateSummary(NpcPackageParseResult parseResult)
    {
        return new NpcPackageImportSummary
        {
            NpcRecordCount = parseResult.Records.Count,
            IgnoredNoMapNpcCount = parseResult.IgnoredNoMapNpcCount,
            IgnoredEmptyPortalCount = parseResult.IgnoredEmptyPortalCount,
            DistinctNpcCount = parseResult.Records.Select(x => x.NpcId).Distinct().Count(),
            DistinctMapCount = parseResult.Records.Select(x => x.MapId).Distinct().Count(),
            ShopNpcCount = parseResult.Records.Count(x => x.TradeItems.Count > 0),
            TradeItemCount = parseResult.Records.Sum(x => x.TradeItems.Count),
            PortalNpcCount = parseResult.Records.Count(x => x.Portal is not null),
            PortalEntryCount = parseResult.Records.Sum(x => x.Portal?.Entries.Count ?? 0),
            PortalRequirementCount = parseResult.Records.Sum(x => x.Portal?.Entries.Sum(y => y.Requirements.Count) ?? 0),
            ModelInfoCount = parseResult.ModelInfoCount,
            NpcEventCount = parseResult.NpcEventCount
        };
    }

    /// <summary>
    /// Only Npc.xml is parsed into records. The model-info and event files are checked for
    /// existence and root name and then reduced to row counts.
    /// </summary>
    private static NpcPackageParseResult LoadPackage(string npcXmlPath, string modelInfoXmlPath, string npcEventXmlPath)
    {
        (List<NpcRecord> npcRows, int ignoredNoMapNpcCount, int ignoredEmptyPortalCount) = LoadNpcRecords(npcXmlPath);
        return new NpcPackageParseResult
        {
            Records = npcRows,
            IgnoredNoMapNpcCount = ignoredNoMapNpcCount,
            IgnoredEmptyPortalCount = ignoredEmptyPortalCount,
            ModelInfoCount = CountRows(modelInfoXmlPath, "NpcModelInfoTable", "ModelInfo"),
            NpcEventCount = CountRows(npcEventXmlPath, "NpcEventTable", "NpcEvent")
        };
    }

    /// <summary>
    /// Returns the kept records plus counts of rows skipped for map 0 and portals skipped for
    /// having no entries. Any other bad row throws, with a message naming the 1-based row and
    /// field.
    /// </summary>
    private static (List<NpcRecord> Records, int IgnoredNoMapNpcCount, int IgnoredEmptyPortalCount) LoadNpcRecords(string npcXmlPath)
    {
        if (!File.Exists(npcXmlPath))
        {
            throw new FileNotFoundException("Npc.xml not found.", npcXmlPath);
        }

        XDocument document = XDocument.Load(npcXmlPath);
        XElement? root = document.Root;
        if (root is null || root.Name.LocalName != "NpcTable")
        {
            throw new InvalidOperationException("Npc.xml root node must be <NpcTable>.");
        }

        List<NpcRecord> records = new();
        HashSet<string> keys = new(StringComparer.Ordinal);
        int rowIndex = 0;
        int ignoredNoMapNpcCount = 0;
        int ignoredEmptyPortalCount = 0;

        foreach (XElement npcElement in root.Elements("Npc"))
        {
            // The index counts every <Npc> element, skipped ones included, so messages match the
            // element's position in the file.
            rowIndex++;
            string context = $"Npc row {rowIndex}";
            int npcId = ReadRequiredInt(npcElement, "NpcId", context);
            int mapId = ReadRequiredInt(npcElement, "MapId", context);
            // These four fields are parsed only so that missing or non-integer values fail the
            // load; their values are discarded.
            ReadRequiredInt(npcElement, "Type", context);
            ReadRequiredInt(npcElement, "MoveType", context);
            ReadRequiredInt(npcElement, "DisplayFlag", context);
            ReadRequiredInt(npcElement, "ModelId", context);

            if (npcId <= 0)
            {
                throw new InvalidOperationException($"{context} has invalid NPC id: '{npcId}'.");
            }

            if (mapId < 0)
            {
                throw new InvalidOperationException($"{context} has invalid map id: '{mapId}'.");
            }

            // A map id of 0 marks an NPC that is not placed. Its portal and trade items are never
            // read, so errors inside them go unreported.
            if (mapId == 0)
            {
                ignoredNoMapNpcCount++;
                continue;
            }

            // A <Portal> without any <PortalEntry> comes back null with the flag set. The NPC is
            // still kept, just without a portal.
            NpcPortalRecord? portal = ReadPortal(npcElement, context, out bool ignoredEmptyPortal);

            if (ignoredEmptyPortal)
            {
                ignoredEmptyPortalCount++;
            }

            List<int> tradeItems = ReadTradeItems(npcElement, context);

            NpcRecord record = new()
            {
                NpcId = npcId,
                MapId = mapId,
                TradeItems = tradeItems,
                Portal = portal
            };

            // The key is "NpcId|MapId" with ordinal comparison, so NPC 101 may appear on maps 1
            // and 2. A second 101 on map 1 throws.
            if (!keys.Add(record.Key))
            {
                throw new InvalidOperationException($"{context} duplicates NPC/map key '{record.Key}'.");
            }

            records.Add(record);
        }

        // This also throws when every row had map id 0 and was skipped.
        if (records.Count == 0)
        {
            throw new InvalidOperationException("Npc.xml does not contain any <Npc> rows.");
        }

        return (records, ignoredNoMapNpcCount, ignoredEmptyPortalCount);
    }

    /// <summary>
    /// A missing &lt;TradeItems&gt; node gives an empty list. Each &lt;ItemId&gt; child must parse
    /// to a positive integer. Duplicate ids are kept, and each one becomes its own inserted row.
    /// </summary>
    private static List<int> ReadTradeItems(XElement npcElement, string context)
    {
        XElement? tradeItemsElement = npcElement.Element("TradeItems");
        if (tradeItemsElement is null)
        {
            return new List<int>();
        }

        List<int> items = new();
        int rowIndex = 0;
        foreach (XElement itemElement in tradeItemsElement.Elements("ItemId"))
        {
            rowIndex++;
            int itemId = ReadIntValue(itemElement, $"{context} TradeItems row {rowIndex}", "ItemId");
            if (itemId <= 0)
            {
                throw new InvalidOperationException($"{context} TradeItems row {rowIndex} has invalid ItemId: '{itemId}'.");
            }

            items.Add(itemId);
        }

        return items;
    }

    /// <summary>
    /// Returns null when there is no &lt;Portal&gt;, or when its &lt;Portals&gt; has no
    /// &lt;PortalEntry&gt;; only the second case sets ignoredEmptyPortal.
    /// </summary>
    private static NpcPortalRecord? ReadPortal(XElement npcElement, string context, out bool ignoredEmptyPortal)
    {
        ignoredEmptyPortal = false;
        XElement? portalElement = npcElement.Element("Portal");
        if (portalElement is null)
        {
            return null;
        }

        // PortalType is read before <Portals> is checked, so even a portal that is later dropped
        // as empty must have a valid PortalType.
        int portalType = ReadRequiredInt(portalElement, "PortalType", context + " Portal");
        XElement? portalsElement = portalElement.Element("Portals");
        if (portalsElement is null)
        {
            throw new InvalidOperationException(context + " Portal is missing the <Portals> node.");
        }

        List<NpcPortalEntryRecord> entries = new();
        int entryIndex = 0;
        foreach (XElement portalEntryElement in portalsElement.Elements("PortalEntry"))
        {
            entryIndex++;
            string entryContext = $"{context} PortalEntry {entryIndex}";
            // EventId is validated but not stored; only the requirements of each entry reach the
            // database.
            ReadRequiredInt(portalEntryElement, "EventId", entryContext);

            XElement? requirementsElement = portalEntryElement.Element("Requirements");
            if (requirementsElement is null)
            {
                throw new InvalidOperationException(entryContext + " is missing the <Requirements> node.");
            }

            List<NpcPortalRequirementRecord> requirements = new();
            int requirementIndex = 0;
            foreach (XElement requirementElement in requirementsElement.Elements("Requirement"))
            {
                requirementIndex++;
                string requirementContext = $"{entryContext} Requirement {requirementIndex}";
                requirements.Add(new NpcPortalRequirementRecord
                {
                    EnableType = ReadRequiredInt(requirementElement, "EnableType", requirementContext),
                    EnableId = ReadRequiredInt(requirementElement, "EnableId", requirementContext),
                    EnableCount = ReadRequiredInt(requirementElement, "EnableCount", requirementContext)
                });
            }

            // Unlike an empty <Portals>, which is tolerated, an entry with no requirements aborts
            // the load.
            if (requirements.Count == 0)
            {
                throw new InvalidOperationException(entryContext + " does not contain any <Requirement> rows.");
            }

            entries.Add(new NpcPortalEntryRecord
            {
                Requirements = requirements
            });
        }

        if (entries.Count == 0)
        {
            ignoredEmptyPortal = true;
            return null;
        }

        return new NpcPortalRecord
        {
            PortalType = portalType,
            Entries = entries
        };
    }

    /// <summary>
    /// Counts only direct children named rowName under the expected root; other elements are
    /// ignored. Nothing inside the rows is validated.
    /// </summary>
    private static int CountRows(string xmlPath, string rootName, string rowName)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException(Path.GetFileName(xmlPath) + " not found.", xmlPath);
        }

        XDocument document = XDocument.Load(xmlPath);
        XElement? root = document.Root;
        if (root is null || root.Name.LocalName != rootName)
        {
            throw new InvalidOperationException(Path.GetFileName(xmlPath) + " root node must be <" + rootName + ">.");
        }

        return root.Elements(rowName).Count();
    }

    /// <summary>
    /// Inserts one [Asset].[Npc] row for each package key not yet present. It reads the new
    /// identity through OUTPUT INSERTED.[Id] and writes it back into the caller's dictionary, so
    /// the dictionary is modified. The command and its parameters are reused across iterations, and
    /// only their values change. Returns the number of rows inserted.
    /// </summary>
    private static int InsertMissingNpcRows(
        SqlConnection connection,
        SqlTransaction transaction,
        IReadOnlyList<NpcRecord> records,
        Dictionary<string, long> npcAssetIds)
    {
        const string sql = @"
INSERT INTO [Asset].[Npc]
([NpcId], [MapId])
OUTPUT INSERTED.[Id]
VALUES
(@NpcId, @MapId);";

        using SqlCommand command = new(sql, connection, transaction);
        command.Parameters.Add("@NpcId", System.Data.SqlDbType.Int);
        command.Parameters.Add("@MapId", System.Data.SqlDbType.Int);

        int insertedCount = 0;
        foreach (NpcRecord record in records)
        {
            if (npcAssetIds.ContainsKey(record.Key))
            {
                continue;
            }

            command.Parameters["@NpcId"].Value = record.NpcId;
            command.Parameters["@MapId"].Value = record.MapId;
            long npcAssetId = Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture);
            npcAssetIds.Add(record.Key, npcAssetId);
            insertedCount++;
        }

        return insertedCount;
    }

    /// <summary>
    /// Creates the session temp table and inserts the ids one row at a time. The caller must pass
    /// distinct ids, because a duplicate violates the primary key and throws. CREATE TABLE also
    /// fails if the table already exists on this connection, so this can run only once per
    /// connection.
    /// </summary>
    private static void FillTempNpcAssetIds(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<long> npcAssetIds)
    {
        const string createSql = "CREATE TABLE #NpcAssetIds ([Id] bigint NOT NULL PRIMARY KEY);";
        using (SqlCommand create = new(createSql, connection, transaction))
        {
            create.ExecuteNonQuery();
        }

        const string insertSql = "INSERT INTO #NpcAssetIds ([Id]) VALUES (@Id);";
        using SqlCommand insert = new(insertSql, connection, transaction);
        insert.Parameters.Add("@Id", System.Data.SqlDbType.BigInt);
        foreach (long npcAssetId in npcAssetIds)
        {
            insert.Parameters["@Id"].Value = npcAssetId;
            insert.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Deletes run from the deepest level upward. Requirement rows are reached through their amount
    /// and portal parents, and amount rows through their portal. Deleting portals first would leave
    /// those joins matching nothing. Each count is the rows-affected value from ExecuteNonQuery.
    /// </summary>
    private static DeleteResult DeleteExistingChildren(SqlConnection connection, SqlTransaction transaction)
    {
        // In [Asset].[NpcPortals] the NpcAssetId column holds the parent [NpcPortalsAmount] id. In
        // [NpcPortalsAmount] it holds the parent [NpcPortal] id. Only [NpcPortal] and [NpcItem]
        // point at the NPC row itself.
        const string deletePortalRequirements = @"
DELETE child
FROM [Asset].[NpcPortals] child
INNER JOIN [Asset].[NpcPortalsAmount] amount ON amount.[Id] = child.[NpcAssetId]
INNER JOIN [Asset].[NpcPortal] portal ON portal.[Id] = amount.[NpcAssetId]
INNER JOIN #NpcAssetIds packageNpc ON packageNpc.[Id] = portal.[NpcAssetId];";

        const string deleteNpcPortalAmounts = @"
DELETE amount
FROM [Asset].[NpcPortalsAmount] amount
INNER JOIN [Asset].[NpcPortal] portal ON portal.[Id] = amount.[NpcAssetId]
INNER JOIN #NpcAssetIds packageNpc ON packageNpc.[Id] = portal.[NpcAssetId];";

        const string deleteNpcPortals = @"
DELETE portal
FROM [Asset].[NpcPortal] portal
INNER JOIN #NpcAssetIds packageNpc ON packageNpc.[Id] = portal.[NpcAssetId];";

        const string deleteNpcItems = @"
DELETE item
FROM [Asset].[NpcItem] item
INNER JOIN #NpcAssetIds packageNpc ON packageNpc.[Id] = item.[NpcAssetId];";

        int deletedPortalRequirements = ExecuteNonQuery(connection, transaction, deletePortalRequirements);
        int deletedNpcPortalAmounts = ExecuteNonQuery(connection, transaction, deleteNpcPortalAmounts);
        int deletedNpcPortals = ExecuteNonQuery(connection, transaction, deleteNpcPortals);
        int deletedNpcItems = ExecuteNonQuery(connection, transaction, deleteNpcItems);

        return new DeleteResult
        {
            ItemCount = deletedNpcItems,
            PortalCount = deletedNpcPortals,
            PortalAmountCount = deletedNpcPortalAmounts,
            PortalRequirementCount = deletedPortalRequirements
        };
    }

    /// <summary>
    /// For each record it inserts one [NpcItem] row per trade item and, when there is a portal, one
    /// [NpcPortal] row. Under that portal it inserts one [NpcPortalsAmount] row per entry, and
    /// under each amount one [NpcPortals] row per requirement. Identities flow downward through
    /// OUTPUT INSERTED.[Id]. For example, a portal with entries holding 1 and 2 requirements
    /// produces 1 portal, 2 amount and 3 requirement rows.
    /// </summary>
    private static InsertResult InsertChildren(
        SqlConnection connection,
        SqlTransaction transaction,
        IReadOnlyList<NpcRecord> records,
        IReadOnlyDictionary<string, long> npcAssetIds)
    {
        InsertResult result = new();

        const string insertItemSql = @"
INSERT INTO [Asset].[NpcItem]
([ItemId], [NpcAssetId])
VALUES
(@ItemId, @NpcAssetId);";

        const string insertPortalSql = @"
INSERT INTO [Asset].[NpcPortal]
([PortalType], [PortalCount], [NpcAssetId])
OUTPUT INSERTED.[Id]
VALUES
(@PortalType, @PortalCount, @NpcAssetId);";

        const string insertPortalAmountSql = @"
INSERT INTO [Asset].[NpcPortalsAmount]
([NpcAssetId])
OUTPUT INSERTED.[Id]
VALUES
(@NpcPortalId);";

        const string insertPortalRequirementSql = @"
INSERT INTO [Asset].[NpcPortals]
([Type], [ResourceAmount], [NpcAssetId], [ItemId])
VALUES
(@Type, @ResourceAmount, @NpcPortalAmountId, @ItemId);";

        using SqlCommand insertItemCommand = new(insertItemSql, connection, transaction);
        insertItemCommand.Parameters.Add("@ItemId", System.Data.SqlDbType.Int);
        insertItemCommand.Parameters.Add("@NpcAssetId", System.Data.SqlDbType.BigInt);

        using SqlCommand insertPortalCommand = new(insertPortalSql, connection, transaction);
        insertPortalCommand.Parameters.Add("@PortalType", System.Data.SqlDbType.Int);
        insertPortalCommand.Parameters.Add("@PortalCount", System.Data.SqlDbType.Int);
        insertPortalCommand.Parameters.Add("@NpcAssetId", System.Data.SqlDbType.BigInt);

        using SqlCommand insertPortalAmountCommand = new(insertPortalAmountSql, connection, transaction);
        insertPortalAmountCommand.Parameters.Add("@NpcPortalId", System.Data.SqlDbType.BigInt);

        using SqlCommand insertPortalRequirementCommand = new(insertPortalRequirementSql, connection, transaction);
        insertPortalRequirementCommand.Parameters.Add("@Type", System.Data.SqlDbType.Int);
        insertPortalRequirementCommand.Parameters.Add("@ResourceAmount", System.Data.SqlDbType.Int);
        insertPortalRequirementCommand.Parameters.Add("@NpcPortalAmountId", System.Data.SqlDbType.BigInt);
        insertPortalRequirementCommand.Parameters.Add("@ItemId", System.Data.SqlDbType.Int);

        foreach (NpcRecord record in records)
        {
            // The indexer throws if a key has no id; ImportSync prevents this by calling
            // InsertMissingNpcRows first.
            long npcAssetId = npcAssetIds[record.Key];

            foreach (int tradeItem in record.TradeItems)
            {
                insertItemCommand.Parameters["@ItemId"].Value = tradeItem;
                insertItemCommand.Parameters["@NpcAssetId"].Value = npcAssetId;
                insertItemCommand.ExecuteNonQuery();
                result.ItemCount++;
            }

            if (record.Portal is null)
            {
                continue;
            }

            insertPortalCommand.Parameters["@PortalType"].Value = record.Portal.PortalType;
            // PortalCount stores the number of entries, which always matches the amount rows
            // inserted just below.
            insertPortalCommand.Parameters["@PortalCount"].Value = record.Portal.Entries.Count;
            insertPortalCommand.Parameters["@NpcAssetId"].Value = npcAssetId;
            long npcPortalId = Convert.ToInt64(insertPortalCommand.ExecuteScalar(), CultureInfo.InvariantCulture);
            result.PortalCount++;

            foreach (NpcPortalEntryRecord entry in record.Portal.Entries)
            {
                insertPortalAmountCommand.Parameters["@NpcPortalId"].Value = npcPortalId;
                long npcPortalAmountId = Convert.ToInt64(insertPortalAmountCommand.ExecuteScalar(), CultureInfo.InvariantCulture);
                result.PortalAmountCount++;

                foreach (NpcPortalRequirementRecord requirement in entry.Requirements)
                {
                    // The XML fields map to differently named columns. EnableType goes to Type,
                    // EnableCount to ResourceAmount, and EnableId to ItemId.
                    insertPortalRequirementCommand.Parameters["@Type"].Value = requirement.EnableType;
                    insertPortalRequirementCommand.Parameters["@ResourceAmount"].Value = requirement.EnableCount;
                    insertPortalRequirementCommand.Parameters["@NpcPortalAmountId"].Value = npcPortalAmountId;
                    insertPortalRequirementCommand.Parameters["@ItemId"].Value = requirement.EnableId;
                    insertPortalRequirementCommand.ExecuteNonQuery();
                    result.PortalRequirementCount++;
                }
            }
        }

        return result;
    }

    private static Dictionary<string, long> ReadNpcAssetIds(SqlConnection connection)
    {
        const string sql = "SELECT [Id], [NpcId], [MapId] FROM [Asset].[Npc];";
        using SqlCommand command = new(sql, connection);
        using SqlDataReader reader = command.ExecuteReader();
        return ReadNpcAssetIds(reader);
    }

    private static Dictionary<string, long> ReadNpcAssetIds(SqlConnection connection, SqlTransaction transaction)
    {
        const string sql = "SELECT [Id], [NpcId], [MapId] FROM [Asset].[Npc];";
        using SqlCommand command = new(sql, connection, transaction);
        using SqlDataReader reader = command.ExecuteReader();
        return ReadNpcAssetIds(reader);
    }

    /// <summary>
    /// Builds the same "NpcId|MapId" key as NpcRecord.Key, and the two formats must stay identical
    /// or no NPC will ever match. GetInt64 and GetInt32 expect Id as bigint and NpcId and MapId as
    /// int. If two rows share a key, the later one read wins.
    /// </summary>
    private static Dictionary<string, long> ReadNpcAssetIds(SqlDataReader reader)
    {
        Dictionary<string, long> ids = new(StringComparer.Ordinal);
        while (reader.Read())
        {
            long id = reader.GetInt64(0);
            int npcId = reader.GetInt32(1);
            int mapId = reader.GetInt32(2);
            ids[npcId + "|" + mapId] = id;
        }

        return ids;
    }

    /// <summary>
    /// Wraps the temp table fill and the counts in a short transaction for the assessment path. The
    /// temp table stays on the connection after commit, since it lives for the session.
    /// </summary>
    private static NpcChildCounts CountExistingChildren(SqlConnection connection, IReadOnlyList<long> npcAssetIds)
    {
        using SqlTransaction transaction = connection.BeginTransaction();

        try
        {
            FillTempNpcAssetIds(connection, transaction, npcAssetIds);
            NpcChildCounts result = CountExistingChildrenFromTemp(connection, transaction);
            transaction.Commit();
            return result;
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Each count follows the same join chain as the matching delete in DeleteExistingChildren, so
    /// counts before an import equal the rows that import will delete.
    /// </summary>
    private static NpcChildCounts CountExistingChildrenFromTemp(SqlConnection connection, SqlTransaction transaction)
    {
        int itemCount = ExecuteScalarInt(connection, transaction, @"
SELECT COUNT(*)
FROM [Asset].[NpcItem] item
INNER JOIN #NpcAssetIds packageNpc ON packageNpc.[Id] = item.[NpcAssetId];");
        int portalCount = ExecuteScalarInt(connection, transaction, @"
SELECT COUNT(*)
FROM [Asset].[NpcPortal] portal
INNER JOIN #NpcAssetIds packageNpc ON packageNpc.[Id] = portal.[NpcAssetId];");
        int portalAmountCount = ExecuteScalarInt(connection, transaction, @"
SELECT COUNT(*)
FROM [Asset].[NpcPortalsAmount] amount
INNER JOIN [Asset].[NpcPortal] portal ON portal.[Id] = amount.[NpcAssetId]
INNER JOIN #NpcAssetIds packageNpc ON packageNpc.[Id] = portal.[NpcAssetId];");
        int portalRequirementCount = ExecuteScalarInt(connection, transaction, @"
SELECT COUNT(*)
FROM [Asset].[NpcPortals] child
INNER JOIN [Asset].[NpcPortalsAmount] amount ON amount.[Id] = child.[NpcAssetId]
INNER JOIN [Asset].[NpcPortal] portal ON portal.[Id] = amount.[NpcAssetId]
INNER JOIN #NpcAssetIds packageNpc ON packageNpc.[Id] = portal.[NpcAssetId];");

        return new NpcChildCounts
        {
            ItemCount = itemCount,
            PortalCount = portalCount,
            PortalAmountCount = portalAmountCount,
            PortalRequirementCount = portalRequirementCount
        };
    }

    private static HashSet<int> ReadIntSet(SqlConnection connection, string sql)
    {
        using SqlCommand command = new(sql, connection);
        using SqlDataReader reader = command.ExecuteReader();
        return ReadIntSet(reader);
    }

    private static HashSet<int> ReadIntSet(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using SqlCommand command = new(sql, connection, transaction);
        using SqlDataReader reader = command.ExecuteReader();
        return ReadIntSet(reader);
    }

    /// <summary>
    /// Converts column 0 with Convert.ToInt32, so smaller integer column types are accepted too.
    /// Repeated values collapse into one entry.
    /// </summary>
    private static HashSet<int> ReadIntSet(SqlDataReader reader)
    {
        HashSet<int> values = new();
        while (reader.Read())
        {
            values.Add(Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture));
        }

        return values;
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        XElement? element = parent.Element(elementName);
        if (element is null)
        {
            throw new InvalidOperationException(recordContext + " is missing required field '" + elementName + "'.");
        }

        return ReadIntValue(element, recordContext, elementName);
    }

    /// <summary>
    /// NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -5 " parses to
    /// -5. Decimals, thousands separators and empty text throw. Value includes the text of nested
    /// elements.
    /// </summary>
    private static int ReadIntValue(XElement element, string recordContext, string elementName)
    {
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Meant for COUNT(*) queries, which always return one int row.
    /// </summary>
    private static int ExecuteScalarInt(SqlConnection connection, string sql)
    {
        using SqlCommand command = new(sql, connection);
        object? value = command.ExecuteScalar();
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using SqlCommand command = new(sql, connection, transaction);
        object? value = command.ExecuteScalar();
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the rows-affected count that the delete totals are built from.
    /// </summary>
    private static int ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using SqlCommand command = new(sql, connection, transaction);
        return command.ExecuteNonQuery();
    }

    /// <summary>
    /// Holds everything LoadPackage produces. Records excludes rows skipped for map 0 and never
    /// contains two records with the same Key.
    /// </summary>
    private sealed class NpcPackageParseResult
    {
        public int IgnoredNoMapNpcCount { get; init; }

        public int IgnoredEmptyPortalCount { get; init; }

        public int ModelInfoCount { get; init; }

        public int NpcEventCount { get; init; }

        public List<NpcRecord> Records { get; init; } = new();
    }

    private sealed class NpcRecord
    {
        public int NpcId { get; init; }

        public int MapId { get; init; }

        /// <summary>
        /// Computed on every access from NpcId and MapId. For NpcId 101 on MapId 2000 it is
        /// "101|2000".
        /// </summary>
        public string Key => $"{NpcId}|{MapId}";

        public List<int> TradeItems { get; init; } = new();

        /// <summary>
        /// Null when the XML had no &lt;Portal&gt;, or had one whose &lt;Portals&gt; held no
        /// entries. When set, it has at least one entry, and each entry has at least one
        /// requirement.
        /// </summary>
        public NpcPortalRecord? Portal { get; init; }
    }

    private sealed class NpcPortalRecord
    {
        public int PortalType { get; init; }

        public List<NpcPortalEntryRecord> Entries { get; init; } = new();
    }

    private sealed class NpcPortalEntryRecord
    {
        public List<NpcPortalRequirementRecord> Requirements { get; init; } = new();
    }

    private sealed class NpcPortalRequirementRecord
    {
        public int EnableType { get; init; }

        public int EnableId { get; init; }

        public int EnableCount { get; init; }
    }

    private sealed class NpcChildCounts
    {
        public int ItemCount { get; init; }

        public int PortalCount { get; init; }

        public int PortalAmountCount { get; init; }

        public int PortalRequirementCount { get; init; }
    }

    private sealed class DeleteResult
    {
        public int ItemCount { get; init; }

        public int PortalCount { get; init; }

        public int PortalAmountCount { get; init; }

        public int PortalRequirementCount { get; init; }
    }

    /// <summary>
    /// Uses setters rather than init because InsertChildren increments each counter as rows are
    /// written.
    /// </summary>
    private sealed class InsertResult
    {
        public int ItemCount { get; set; }

        public int PortalCount { get; set; }

        public int PortalAmountCount { get; set; }

        public int PortalRequirementCount { get; set; }
    }
}
