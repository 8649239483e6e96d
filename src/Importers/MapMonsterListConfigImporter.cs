/*
 * Reads a MapMonsterList XML file of monster spawn rows and does one of three things with it:
 * summarises it, compares it against SQL Server config tables, or replaces the mob config tables
 * with rows built from it. All three public entry points start with LoadGroups, which validates
 * each row into a spawn group. ImportReplace then requires every map and monster type to exist in
 * Config.Map and Asset.MonsterBaseInfo. It expands each group into Count individual mob records
 * and copies reward values from templates taken from the existing Config.Mob rows before deleting
 * them. Inside one transaction it deletes child tables before parents, inserts six tables with
 * explicit ids under IDENTITY_INSERT and reseeds each identity. Any failure turns IDENTITY_INSERT
 * off and rolls back.
 */
using System.Data;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

/// <summary>
/// Holds no state. Each public method reloads the XML and, where it uses the database, opens and
/// disposes its own connection, so the methods can be called in any order.
/// </summary>
public static class MapMonsterListConfigImporter
{
    /// <summary>
    /// Checks the XML alone without touching the database. LoadGroups throws on the first bad row;
    /// otherwise the summary counts raw spawn rows, the mobs they expand to (the sum of each Count,
    /// so a row with Count 0 adds nothing), distinct maps and monster types, and repeated rows.
    /// </summary>
    public static MapMonsterListConfigSummary ValidateXml(string xmlPath)
    {
        var groups = LoadGroups(xmlPath);
        return new MapMonsterListConfigSummary
        {
            SpawnRecordCount = groups.Count,
            ExpandedMobRecordCount = groups.Sum(x => x.Count),
            DistinctMapCount = groups.Select(x => x.MapId).Distinct().Count(),
            DistinctMonsterTypeCount = groups.Select(x => x.MonsterType).Distinct().Count(),
            DuplicateSpawnKeyCount = CountDuplicateSpawnKeys(groups),
        };
    }

    /// <summary>
    /// Reports the XML figures plus how they line up with the database, without changing anything.
    /// It counts distinct maps lacking a Config.Map row, distinct monster types lacking
    /// Asset.MonsterBaseInfo, and types that have at least one existing Config.Mob row to copy
    /// rewards from. The two reward counts split the distinct types, so RewardTemplateTypeCount
    /// plus MissingRewardTemplateTypeCount equals DistinctMonsterTypeCount.
    /// </summary>
    public static MapMonsterListConfigSummary AssessDatabase(string connectionString, string xmlPath)
    {
        var groups = LoadGroups(xmlPath);

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        var configMapIds = ReadIntSet(connection, "SELECT [MapId] FROM [Config].[Map];");
        var monsterTypes = ReadIntSet(connection, "SELECT [Type] FROM [Asset].[MonsterBaseInfo];");
        // Any type present in Config.Mob counts as having a reward template, which matches how
        // LoadRewardTemplates picks its model rows by Type.
        var rewardTemplateTypes = ReadIntSet(connection, "SELECT DISTINCT [Type] FROM [Config].[Mob];");

        // Materialised once because three of the counts below reuse it.
        var distinctMonsterTypes = groups.Select(x => x.MonsterType).Distinct().ToList();
        return new MapMonsterListConfigSummary
        {
            SpawnRecordCount = groups.Count,
            ExpandedMobRecordCount = groups.Sum(x => x.Count),
            DistinctMapCount = groups.Select(x => x.MapId).Distinct().Count(),
            DistinctMonsterTypeCount = distinctMonsterTypes.Count,
            DuplicateSpawnKeyCount = CountDuplicateSpawnKeys(groups),
            MissingConfigMapCount = groups.Select(x => x.MapId).Distinct().Count(x => !configMapIds.Contains(x)),
            MissingMonsterBaseInfoCount = distinctMonsterTypes.Count(x => !monsterTypes.Contains(x)),
            RewardTemplateTypeCount = distinctMonsterTypes.Count(x => rewardTemplateTypes.Contains(x)),
            MissingRewardTemplateTypeCount = distinctMonsterTypes.Count(x => !rewardTemplateTypes.Contains(x)),
            CurrentConfigMobCount = CountTable(connection, "[Config].[Mob]"),
            CurrentMobLocationCount = CountTable(connection, "[Config].[MobLocation]"),
            CurrentMobDropRewardCount = CountTable(connection, "[Config].[MobDropReward]"),
            CurrentMobExpRewardCount = CountTable(connection, "[Config].[MobExpReward]"),
            CurrentItemDropRewardCount = CountTable(connection, "[Config].[ItemDropReward]"),
            CurrentBitsDropRewardCount = CountTable(connection, "[Config].[BitsDropReward]"),
        };
    }

    /// <summary>
    /// Replaces all mob config rows with rows built from the XML. The missing-map and missing-type
    /// checks run before any write and throw without changing anything. A missing reward template
    /// is not an error; it only gives zero rewards to that type.
    /// </summary>
    public static MapMonsterListConfigSummary ImportReplace(string connectionString, string xmlPath)
    {
        var groups = LoadGroups(xmlPath);

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        // All three lookups are read before the transaction begins and before anything is deleted.
        // The reward templates in particular come from Config.Mob and its reward tables, which
        // DeleteExistingRows empties.
        var mapConfigIds = LoadMapConfigIds(connection);
        var monsterBaseInfo = LoadMonsterBaseInfo(connection);
        var rewardTemplates = LoadRewardTemplates(connection);

        // Only the count and the first missing id reach the message, in order of first appearance
        // in the XML. For example, maps 5 and 9 missing gives "2 maps … First missing map: 5".
        var missingMapIds = groups.Select(x => x.MapId).Distinct().Where(x => !mapConfigIds.ContainsKey(x)).ToList();
        if (missingMapIds.Count > 0)
        {
            throw new InvalidOperationException($"MapMonsterList.xml references {missingMapIds.Count} maps missing from Config.Map. Import MapList first. First missing map: {missingMapIds[0]}.");
        }

        var missingMonsterTypes = groups.Select(x => x.MonsterType).Distinct().Where(x => !monsterBaseInfo.ContainsKey(x)).ToList();
        if (missingMonsterTypes.Count > 0)
        {
            throw new InvalidOperationException($"MapMonsterList.xml references {missingMonsterTypes.Count} monster types missing from Asset.MonsterBaseInfo. Import Monster first. First missing monster type: {missingMonsterTypes[0]}.");
        }

        // Runs only after both checks pass, because ExpandGroups indexes both dictionaries
        // directly and would throw KeyNotFoundException on a missing key.
        var expanded = ExpandGroups(groups, mapConfigIds, monsterBaseInfo);
        // Counted for the result only. Such types still get their mobs, with zero amounts and no
        // item or bits drops.
        var missingRewardTemplateCount = groups.Select(x => x.MonsterType).Distinct().Count(x => !rewardTemplates.ContainsKey(x));

        // Every statement below must carry this transaction; SqlClient refuses to run a command on
        // this connection without it while the transaction is open.
        using var transaction = connection.BeginTransaction();
        try
        {
            // Counted inside the transaction just before the delete, so the Deleted figures in the
            // result are exactly the rows this delete removes.
            var currentSummary = CountCurrentRows(connection, transaction);

            // Inserts go parent first: Mob rows, then rows keyed by the mob id, then item and bits
            // rows. Those last rows use the MobDropReward id as DropRewardId, which is the same
            // value as the mob id.
            DeleteExistingRows(connection, transaction);
            InsertMobs(connection, transaction, expanded);
            InsertLocations(connection, transaction, expanded);
            InsertDropRewards(connection, transaction, expanded, rewardTemplates);
            InsertExpRewards(connection, transaction, expanded, rewardTemplates);
            var insertedItemDropRewards = InsertItemDropRewards(connection, transaction, expanded, rewardTemplates);
            var insertedBitsDropRewards = InsertBitsDropRewards(connection, transaction, expanded, rewardTemplates);

            // Nothing is kept unless the delete and all six inserts have succeeded.
            transaction.Commit();

            return new MapMonsterListConfigSummary
            {
                SpawnRecordCount = groups.Count,
                ExpandedMobRecordCount = expanded.Count,
                DistinctMapCount = groups.Select(x => x.MapId).Distinct().Count(),
                DistinctMonsterTypeCount = groups.Select(x => x.MonsterType).Distinct().Count(),
                DuplicateSpawnKeyCount = CountDuplicateSpawnKeys(groups),
                RewardTemplateTypeCount = groups.Select(x => x.MonsterType).Distinct().Count(x => rewardTemplates.ContainsKey(x)),
                MissingRewardTemplateTypeCount = missingRewardTemplateCount,
                DeletedConfigMobCount = currentSummary.CurrentConfigMobCount,
                DeletedMobLocationCount = currentSummary.CurrentMobLocationCount,
                DeletedMobDropRewardCount = currentSummary.CurrentMobDropRewardCount,
                DeletedMobExpRewardCount = currentSummary.CurrentMobExpRewardCount,
                DeletedItemDropRewardCount = currentSummary.CurrentItemDropRewardCount,
                DeletedBitsDropRewardCount = currentSummary.CurrentBitsDropRewardCount,
                InsertedConfigMobCount = expanded.Count,
                InsertedMobLocationCount = expanded.Count,
                InsertedMobDropRewardCount = expanded.Count,
                InsertedMobExpRewardCount = expanded.Count,
                InsertedItemDropRewardCount = insertedItemDropRewards,
                InsertedBitsDropRewardCount = insertedBitsDropRewards,
            };
        }
        catch
        {
            // SET IDENTITY_INSERT is a session setting, not part of the transaction, so a failure
            // between an ON and its OFF would leave it on. It is cleared first, then the writes
            // are rolled back and the original exception is rethrown.
            TryDisableIdentityInsert(connection, transaction);
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Parses and validates every spawn row into a group. It throws on the first problem, with a
    /// message that names the 1-based row number and the field.
    /// </summary>
    private static List<MapMonsterSpawnGroup> LoadGroups(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("MapMonsterList.xml not found.", xmlPath);
        }

        // XDocument.Load throws on a file that is not well-formed XML, before any of the checks
        // below.
        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        // Compares the local name only, so a namespace on the root element is accepted.
        if (root is null || root.Name.LocalName != "MapMonsterList")
        {
            throw new InvalidOperationException("MapMonsterList.xml root node must be <MapMonsterList>.");
        }

        var fileGroups = root.Element("FileGroups");
        if (fileGroups is null)
        {
            throw new InvalidOperationException("MapMonsterList.xml is missing the <FileGroups> node.");
        }

        var groups = new List<MapMonsterSpawnGroup>();
        var spawnRowNumber = 0;
        // Walks FileGroup/MapGroups/MapGroup/Monsters/Monster in document order. A missing level
        // at any depth just yields no rows, and the empty check below turns that into an error.
        foreach (var monsterElement in fileGroups.Elements("FileGroup").Elements("MapGroups").Elements("MapGroup").Elements("Monsters").Elements("Monster"))
        {
            spawnRowNumber++;
            // The number runs across all file and map groups, so "spawn row 7" means the seventh
            // Monster element in the whole file.
            var recordContext = $"MapMonsterList spawn row {spawnRowNumber}";
            var mapId = ReadRequiredInt(monsterElement, "s_dwMapID", recordContext);
            var monsterType = ReadRequiredInt(monsterElement, "s_dwMonsterTableID", recordContext);
            var x = ReadRequiredInt(monsterElement, "s_nCenterX", recordContext);
            var y = ReadRequiredInt(monsterElement, "s_nCenterY", recordContext);
            var radius = ReadRequiredInt(monsterElement, "s_nRadius", recordContext);
            var count = ReadRequiredInt(monsterElement, "s_nCount", recordContext);
            var respawnSeconds = ReadRequiredInt(monsterElement, "s_nResponTime", recordContext);
            var moveType = ReadRequiredInt(monsterElement, "s_nMoveType", recordContext);
            // These four fields are read only to require them. A row that lacks one, or holds a
            // non-integer in one, is rejected, though the values are never used.
            _ = ReadRequiredInt(monsterElement, "s_nKillgen_MonFTID", recordContext);
            _ = ReadRequiredInt(monsterElement, "s_nKillgen_Count", recordContext);
            _ = ReadRequiredInt(monsterElement, "s_nKillgen_ViewCnt", recordContext);
            _ = ReadRequiredInt(monsterElement, "s_bInsRespon", recordContext);

            // MobLocation stores the map as smallint and InsertLocations casts to short. A value
            // such as 40000 is therefore rejected here, with its row number, instead of becoming a
            // different short later.
            if (mapId < short.MinValue || mapId > short.MaxValue)
            {
                throw new InvalidOperationException($"{recordContext} has out-of-range smallint map value in 's_dwMapID': '{mapId}'.");
            }

            // Zero and negative types are rejected here. Positive types must still exist in
            // Asset.MonsterBaseInfo, which only ImportReplace enforces.
            if (monsterType <= 0)
            {
                throw new InvalidOperationException($"{recordContext} has invalid monster type in 's_dwMonsterTableID': '{monsterType}'.");
            }

            // Count 0 passes: the row still counts as a spawn record but expands to no mobs. X, Y
            // and MoveType may be negative.
            if (radius < 0 || count < 0 || respawnSeconds < 0)
            {
                throw new InvalidOperationException($"{recordContext} has negative radius/count/respawn values.");
            }

            groups.Add(new MapMonsterSpawnGroup
            {
                MapId = mapId,
                MonsterType = monsterType,
                X = x,
                Y = y,
                Radius = radius,
                Count = count,
                RespawnSeconds = respawnSeconds,
                MoveType = moveType,
            });
        }

        // Also reached when the nested path exists but contains no Monster elements.
        if (groups.Count == 0)
        {
            throw new InvalidOperationException("MapMonsterList.xml does not contain any monster spawn rows.");
        }

        return groups;
    }

    /// <summary>
    /// Turns each group into Count records with ids 1, 2, 3 … in XML order. For example, groups
    /// with Count 2 and 3 give ids 1–2 and 3–5. Each id is written unchanged as the Mob,
    /// MobLocation, MobDropReward and MobExpReward id, and the later insert methods rely on that.
    /// </summary>
    private static List<MapMonsterMobRecord> ExpandGroups(
        IReadOnlyList<MapMonsterSpawnGroup> groups,
        IReadOnlyDictionary<int, long> mapConfigIds,
        IReadOnlyDictionary<int, MonsterBaseInfoRecord> monsterBaseInfo)
    {
        var records = new List<MapMonsterMobRecord>();
        // Starting at 1 fits because ImportReplace empties the tables before any insert.
        var nextId = 1L;

        foreach (var group in groups)
        {
            // One MonsterBaseInfoRecord instance is shared by every record of the group; nothing
            // modifies it afterwards.
            var monster = monsterBaseInfo[group.MonsterType];
            for (var i = 0; i < group.Count; i++)
            {
                records.Add(new MapMonsterMobRecord
                {
                    Id = nextId++,
                    MapId = group.MapId,
                    GameMapConfigId = mapConfigIds[group.MapId],
                    X = group.X,
                    Y = group.Y,
                    RespawnSeconds = group.RespawnSeconds,
                    Monster = monster,
                });
            }
        }

        return records;
    }

    /// <summary>
    /// Maps the XML map number (MapId) to the Config.Map row id, which is written as
    /// GameMapConfigId. If two rows share a MapId, the last one read wins.
    /// </summary>
    private static Dictionary<int, long> LoadMapConfigIds(SqlConnection connection)
    {
        using var command = new SqlCommand("SELECT [Id], [MapId] FROM [Config].[Map];", connection);
        using var reader = command.ExecuteReader();
        var results = new Dictionary<int, long>();
        while (reader.Read())
        {
            results[Convert.ToInt32(reader["MapId"], CultureInfo.InvariantCulture)] = Convert.ToInt64(reader["Id"], CultureInfo.InvariantCulture);
        }
        return results;
    }

    /// <summary>
    /// Reads every monster's base stats, keyed by Type, to copy into each inserted Mob row. A
    /// repeated Type keeps the last row read. Convert.ToByte throws if Level is outside 0–255.
    /// </summary>
    private static Dictionary<int, MonsterBaseInfoRecord> LoadMonsterBaseInfo(SqlConnection connection)
    {
        using var command = new SqlCommand(@"
SELECT [Type], [Model], [Name], [Level], [ViewRange], [HuntRange], [ReactionType], [Attribute], [Element],
       [Family1], [Family2], [Family3], [ASValue], [ARValue], [ATValue], [BLValue], [CTValue], [DEValue],
       [DSValue], [EVValue], [HPValue], [HTValue], [MSValue], [WSValue], [Class]
FROM [Asset].[MonsterBaseInfo];", connection);
        using var reader = command.ExecuteReader();
        var results = new Dictionary<int, MonsterBaseInfoRecord>();
        while (reader.Read())
        {
            var type = Convert.ToInt32(reader["Type"], CultureInfo.InvariantCulture);
            results[type] = new MonsterBaseInfoRecord
            {
                Type = type,
                Model = Convert.ToInt32(reader["Model"], CultureInfo.InvariantCulture),
                Name = Convert.ToString(reader["Name"], CultureInfo.InvariantCulture) ?? string.Empty,
                Level = Convert.ToByte(reader["Level"], CultureInfo.InvariantCulture),
                ViewRange = Convert.ToInt32(reader["ViewRange"], CultureInfo.InvariantCulture),
                HuntRange = Convert.ToInt32(reader["HuntRange"], CultureInfo.InvariantCulture),
                ReactionType = Convert.ToInt32(reader["ReactionType"], CultureInfo.InvariantCulture),
                Attribute = Convert.ToInt32(reader["Attribute"], CultureInfo.InvariantCulture),
                Element = Convert.ToInt32(reader["Element"], CultureInfo.InvariantCulture),
                Family1 = Convert.ToInt32(reader["Family1"], CultureInfo.InvariantCulture),
                Family2 = Convert.ToInt32(reader["Family2"], CultureInfo.InvariantCulture),
                Family3 = Convert.ToInt32(reader["Family3"], CultureInfo.InvariantCulture),
                ASValue = Convert.ToInt32(reader["ASValue"], CultureInfo.InvariantCulture),
                ARValue = Convert.ToInt32(reader["ARValue"], CultureInfo.InvariantCulture),
                ATValue = Convert.ToInt32(reader["ATValue"], CultureInfo.InvariantCulture),
                BLValue = Convert.ToInt32(reader["BLValue"], CultureInfo.InvariantCulture),
                CTValue = Convert.ToInt32(reader["CTValue"], CultureInfo.InvariantCulture),
                DEValue = Convert.ToInt32(reader["DEValue"], CultureInfo.InvariantCulture),
                DSValue = Convert.ToInt32(reader["DSValue"], CultureInfo.InvariantCulture),
                EVValue = Convert.ToInt32(reader["EVValue"], CultureInfo.InvariantCulture),
                HPValue = Convert.ToInt32(reader["HPValue"], CultureInfo.InvariantCulture),
                HTValue = Convert.ToInt32(reader["HTValue"], CultureInfo.InvariantCulture),
                MSValue = Convert.ToInt32(reader["MSValue"], CultureInfo.InvariantCulture),
                WSValue = Convert.ToInt32(reader["WSValue"], CultureInfo.InvariantCulture),
                Class = Convert.ToInt32(reader["Class"], CultureInfo.InvariantCulture),
            };
        }
        return results;
    }

    /// <summary>
    /// Builds one reward template per monster type from the existing Config rows, always using the
    /// Config.Mob row with the lowest Id for that type as the model. The three queries share the
    /// same TemplateMob CTE. The first creates each template with drop amounts and experience; the
    /// next two attach item drops and a bits drop to it.
    /// </summary>
    private static Dictionary<int, RewardTemplate> LoadRewardTemplates(SqlConnection connection)
    {
        var templates = new Dictionary<int, RewardTemplate>();

        using (var mobRewardCommand = new SqlCommand(@"
WITH TemplateMob AS
(
    SELECT [Type], MIN([Id]) AS [MobId]
    FROM [Config].[Mob]
    GROUP BY [Type]
)
SELECT t.[Type], dr.[MinAmount], dr.[MaxAmount],
       er.[TamerExperience], er.[DigimonExperience], er.[NatureExperience], er.[ElementExperience], er.[SkillExperience]
FROM TemplateMob t
LEFT JOIN [Config].[MobDropReward] dr ON dr.[MobId] = t.[MobId]
LEFT JOIN [Config].[MobExpReward] er ON er.[MobId] = t.[MobId];", connection))
        using (var reader = mobRewardCommand.ExecuteReader())
        {
            // Left joins keep types whose model mob has no drop or experience row. Those columns
            // come back NULL, and the ReadXOrDefault helpers turn them into 0.
            while (reader.Read())
            {
                var type = Convert.ToInt32(reader["Type"], CultureInfo.InvariantCulture);
                // If the joins return several rows for one type, each later row replaces the
                // template built from the earlier one.
                templates[type] = new RewardTemplate
                {
                    DropMinAmount = ReadByteOrDefault(reader, "MinAmount"),
                    DropMaxAmount = ReadByteOrDefault(reader, "MaxAmount"),
                    TamerExperience = ReadLongOrDefault(reader, "TamerExperience"),
                    DigimonExperience = ReadLongOrDefault(reader, "DigimonExperience"),
                    NatureExperience = ReadShortOrDefault(reader, "NatureExperience"),
                    ElementExperience = ReadShortOrDefault(reader, "ElementExperience"),
                    SkillExperience = ReadShortOrDefault(reader, "SkillExperience"),
                };
            }
        }

        // Inner joins here, so model mobs without item drops simply contribute no rows. ORDER BY
        // i.Id keeps each type's drops in stored order, which InsertItemDropRewards reproduces for
        // every mob.
        using (var itemDropCommand = new SqlCommand(@"
WITH TemplateMob AS
(
    SELECT [Type], MIN([Id]) AS [MobId]
    FROM [Config].[Mob]
    GROUP BY [Type]
)
SELECT t.[Type], i.[ItemId], i.[MinAmount], i.[MaxAmount], i.[Chance], i.[Rank]
FROM TemplateMob t
JOIN [Config].[MobDropReward] dr ON dr.[MobId] = t.[MobId]
JOIN [Config].[ItemDropReward] i ON i.[DropRewardId] = dr.[Id]
ORDER BY t.[Type], i.[Id];", connection))
        using (var reader = itemDropCommand.ExecuteReader())
        {
            while (reader.Read())
            {
                var type = Convert.ToInt32(reader["Type"], CultureInfo.InvariantCulture);
                // Every type seen here also came out of the first query, since both start from the
                // same CTE; the check only guards the lookup.
                if (templates.TryGetValue(type, out var template))
                {
                    template.ItemDrops.Add(new ItemDropTemplate
                    {
                        ItemId = Convert.ToInt32(reader["ItemId"], CultureInfo.InvariantCulture),
                        MinAmount = Convert.ToInt32(reader["MinAmount"], CultureInfo.InvariantCulture),
                        MaxAmount = Convert.ToInt32(reader["MaxAmount"], CultureInfo.InvariantCulture),
                        Chance = Convert.ToDecimal(reader["Chance"], CultureInfo.InvariantCulture),
                        Rank = Convert.ToInt32(reader["Rank"], CultureInfo.InvariantCulture),
                    });
                }
            }
        }

        // Ordered by b.Id so that, with the null check below, a type keeps only its lowest-Id bits
        // row.
        using (var bitsDropCommand = new SqlCommand(@"
WITH TemplateMob AS
(
    SELECT [Type], MIN([Id]) AS [MobId]
    FROM [Config].[Mob]
    GROUP BY [Type]
)
SELECT t.[Type], b.[MinAmount], b.[MaxAmount], b.[Chance]
FROM TemplateMob t
JOIN [Config].[MobDropReward] dr ON dr.[MobId] = t.[MobId]
JOIN [Config].[BitsDropReward] b ON b.[DropRewardId] = dr.[Id]
ORDER BY t.[Type], b.[Id];", connection))
        using (var reader = bitsDropCommand.ExecuteReader())
        {
            while (reader.Read())
            {
                var type = Convert.ToInt32(reader["Type"], CultureInfo.InvariantCulture);
                // Later bits rows for the same type are skipped, so at most one bits row is
                // written per mob.
                if (templates.TryGetValue(type, out var template) && template.BitsDrop is null)
                {
                    template.BitsDrop = new BitsDropTemplate
                    {
                        MinAmount = Convert.ToInt32(reader["MinAmount"], CultureInfo.InvariantCulture),
                        MaxAmount = Convert.ToInt32(reader["MaxAmount"], CultureInfo.InvariantCulture),
                        Chance = Convert.ToDecimal(reader["Chance"], CultureInfo.InvariantCulture),
                    };
                }
            }
        }

        return templates;
    }

    /// <summary>
    /// Removes every row from the six tables. The tables holding a DropRewardId or MobId are
    /// emptied before MobDropReward and Config.Mob, the rows those columns point at.
    /// </summary>
    private static void DeleteExistingRows(SqlConnection connection, SqlTransaction transaction)
    {
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Config].[ItemDropReward];");
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Config].[BitsDropReward];");
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Config].[MobExpReward];");
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Config].[MobLocation];");
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Config].[MobDropReward];");
        ExecuteNonQuery(connection, transaction, "DELETE FROM [Config].[Mob];");
    }

    /// <summary>
    /// Inserts one Mob row per record, with the record id as Id. IDENTITY_INSERT must be on to
    /// supply explicit ids, and SQL Server allows it on only one table per session at a time. Each
    /// insert method therefore turns it off again before the next one starts.
    /// </summary>
    private static void InsertMobs(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<MapMonsterMobRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[Mob] ON;");
        using var command = new SqlCommand(@"
INSERT INTO [Config].[Mob]
([Id], [Type], [Model], [Name], [Level], [ViewRange], [HuntRange], [ReactionType], [Attribute], [Element],
 [Family1], [Family2], [Family3], [RespawnInterval], [GameMapConfigId], [ASValue], [ARValue], [ATValue],
 [BLValue], [CTValue], [DEValue], [DSValue], [EVValue], [HPValue], [HTValue], [MSValue], [WSValue], [Class],
 [Coliseum], [ColiseumMobType], [Round], [WeekDay], [DeathTime], [ResurrectionTime], [MobObjectId])
VALUES
(@Id, @Type, @Model, @Name, @Level, @ViewRange, @HuntRange, @ReactionType, @Attribute, @Element,
 @Family1, @Family2, @Family3, @RespawnInterval, @GameMapConfigId, @ASValue, @ARValue, @ATValue,
 @BLValue, @CTValue, @DEValue, @DSValue, @EVValue, @HPValue, @HTValue, @MSValue, @WSValue, @Class,
 @Coliseum, @ColiseumMobType, @Round, @WeekDay, @DeathTime, @ResurrectionTime, @MobObjectId);", connection, transaction);
        // Parameters are created once and only their values change per row, so one command object
        // serves every insert.
        AddMobParameters(command);

        foreach (var record in records)
        {
            BindMobParameters(command, record);
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[Mob] OFF;");
        // Reseeding to the last id written (for example 5 after ids 1–5) makes the next
        // identity-generated row continue after 5 rather than reuse an imported id.
        ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Config].[Mob]', RESEED, {records.Count});");
    }

    /// <summary>
    /// One location row per mob, with Id and MobConfigId both equal to the mob id. The XML radius
    /// and move type are not stored.
    /// </summary>
    private static void InsertLocations(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<MapMonsterMobRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[MobLocation] ON;");
        using var command = new SqlCommand(@"
INSERT INTO [Config].[MobLocation]
([Id], [MobConfigId], [MapId], [X], [Y], [Z])
VALUES
(@Id, @MobConfigId, @MapId, @X, @Y, @Z);", connection, transaction);
        AddParameter(command, "@Id", SqlDbType.BigInt);
        AddParameter(command, "@MobConfigId", SqlDbType.BigInt);
        AddParameter(command, "@MapId", SqlDbType.SmallInt);
        AddParameter(command, "@X", SqlDbType.Int);
        AddParameter(command, "@Y", SqlDbType.Int);
        // Z is a decimal(9,2) parameter and is always set to 0, because the XML rows carry no
        // height.
        var zParameter = command.Parameters.Add("@Z", SqlDbType.Decimal);
        zParameter.Precision = 9;
        zParameter.Scale = 2;

        foreach (var record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@MobConfigId"].Value = record.Id;
            // The cast keeps the value because LoadGroups has already checked the smallint range.
            command.Parameters["@MapId"].Value = (short)record.MapId;
            command.Parameters["@X"].Value = record.X;
            command.Parameters["@Y"].Value = record.Y;
            command.Parameters["@Z"].Value = 0m;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[MobLocation] OFF;");
        ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Config].[MobLocation]', RESEED, {records.Count});");
    }

    /// <summary>
    /// One drop-reward row per mob, with Id and MobId both equal to the mob id, so item and bits
    /// rows can later use the mob id as DropRewardId. Amounts come from the type's template, or are
    /// 0 when the type has none.
    /// </summary>
    private static void InsertDropRewards(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<MapMonsterMobRecord> records, IReadOnlyDictionary<int, RewardTemplate> rewardTemplates)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[MobDropReward] ON;");
        using var command = new SqlCommand(@"
INSERT INTO [Config].[MobDropReward]
([Id], [MinAmount], [MaxAmount], [MobId])
VALUES
(@Id, @MinAmount, @MaxAmount, @MobId);", connection, transaction);
        AddParameter(command, "@Id", SqlDbType.BigInt);
        AddParameter(command, "@MinAmount", SqlDbType.TinyInt);
        AddParameter(command, "@MaxAmount", SqlDbType.TinyInt);
        AddParameter(command, "@MobId", SqlDbType.BigInt);

        foreach (var record in records)
        {
            // Looked up per record by monster type; all records of one type get the same template
            // values.
            var template = GetTemplateOrDefault(rewardTemplates, record.Monster.Type);
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@MinAmount"].Value = template.DropMinAmount;
            command.Parameters["@MaxAmount"].Value = template.DropMaxAmount;
            command.Parameters["@MobId"].Value = record.Id;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[MobDropReward] OFF;");
        ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Config].[MobDropReward]', RESEED, {records.Count});");
    }

    /// <summary>
    /// One experience row per mob with the template's values, or zeros for types without a
    /// template. Id and MobId both equal the mob id.
    /// </summary>
    private static void InsertExpRewards(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<MapMonsterMobRecord> records, IReadOnlyDictionary<int, RewardTemplate> rewardTemplates)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[MobExpReward] ON;");
        using var command = new SqlCommand(@"
INSERT INTO [Config].[MobExpReward]
([Id], [TamerExperience], [DigimonExperience], [NatureExperience], [ElementExperience], [SkillExperience], [MobId])
VALUES
(@Id, @TamerExperience, @DigimonExperience, @NatureExperience, @ElementExperience, @SkillExperience, @MobId);", connection, transaction);
        AddParameter(command, "@Id", SqlDbType.BigInt);
        AddParameter(command, "@TamerExperience", SqlDbType.BigInt);
        AddParameter(command, "@DigimonExperience", SqlDbType.BigInt);
        AddParameter(command, "@NatureExperience", SqlDbType.SmallInt);
        AddParameter(command, "@ElementExperience", SqlDbType.SmallInt);
        AddParameter(command, "@SkillExperience", SqlDbType.SmallInt);
        AddParameter(command, "@MobId", SqlDbType.BigInt);

        foreach (var record in records)
        {
            var template = GetTemplateOrDefault(rewardTemplates, record.Monster.Type);
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@TamerExperience"].Value = template.TamerExperience;
            command.Parameters["@DigimonExperience"].Value = template.DigimonExperience;
            command.Parameters["@NatureExperience"].Value = template.NatureExperience;
            command.Parameters["@ElementExperience"].Value = template.ElementExperience;
            command.Parameters["@SkillExperience"].Value = template.SkillExperience;
            command.Parameters["@MobId"].Value = record.Id;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[MobExpReward] OFF;");
        ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Config].[MobExpReward]', RESEED, {records.Count});");
    }

    /// <summary>
    /// Writes a copy of the template's item drop list for each mob of that type, numbering ids from
    /// 1 across all mobs, and returns how many rows it wrote. For example, two mobs 1 and 2 of a
    /// type with three item drops give ids 1–6, DropRewardId 1,1,1,2,2,2, and a result of 6.
    /// </summary>
    private static int InsertItemDropRewards(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<MapMonsterMobRecord> records, IReadOnlyDictionary<int, RewardTemplate> rewardTemplates)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[ItemDropReward] ON;");
        using var command = new SqlCommand(@"
INSERT INTO [Config].[ItemDropReward]
([Id], [ItemId], [MinAmount], [MaxAmount], [Chance], [DropRewardId], [Rank])
VALUES
(@Id, @ItemId, @MinAmount, @MaxAmount, @Chance, @DropRewardId, @Rank);", connection, transaction);
        AddParameter(command, "@Id", SqlDbType.BigInt);
        AddParameter(command, "@ItemId", SqlDbType.Int);
        AddParameter(command, "@MinAmount", SqlDbType.Int);
        AddParameter(command, "@MaxAmount", SqlDbType.Int);
        // Declared with explicit precision 9 and scale 2, because AddParameter leaves precision
        // and scale unset.
        var chanceParameter = command.Parameters.Add("@Chance", SqlDbType.Decimal);
        chanceParameter.Precision = 9;
        chanceParameter.Scale = 2;
        AddParameter(command, "@DropRewardId", SqlDbType.BigInt);
        AddParameter(command, "@Rank", SqlDbType.Int);

        var nextId = 1L;
        foreach (var record in records)
        {
            var template = GetTemplateOrDefault(rewardTemplates, record.Monster.Type);
            foreach (var drop in template.ItemDrops)
            {
                // The id keeps counting across mobs instead of restarting per mob.
                command.Parameters["@Id"].Value = nextId++;
                command.Parameters["@ItemId"].Value = drop.ItemId;
                command.Parameters["@MinAmount"].Value = drop.MinAmount;
                command.Parameters["@MaxAmount"].Value = drop.MaxAmount;
                command.Parameters["@Chance"].Value = drop.Chance;
                command.Parameters["@DropRewardId"].Value = record.Id;
                command.Parameters["@Rank"].Value = drop.Rank;
                command.ExecuteNonQuery();
            }
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[ItemDropReward] OFF;");
        // Reseeds to the last id written; with no item drops at all this is 0.
        ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Config].[ItemDropReward]', RESEED, {nextId - 1});");
        return Convert.ToInt32(nextId - 1, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Works like the item drops, but writes at most one row per mob and none for types without a
    /// bits template. Ids are numbered only over mobs that get a row, and the method returns that
    /// count.
    /// </summary>
    private static int InsertBitsDropRewards(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<MapMonsterMobRecord> records, IReadOnlyDictionary<int, RewardTemplate> rewardTemplates)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[BitsDropReward] ON;");
        using var command = new SqlCommand(@"
INSERT INTO [Config].[BitsDropReward]
([Id], [MinAmount], [MaxAmount], [Chance], [DropRewardId])
VALUES
(@Id, @MinAmount, @MaxAmount, @Chance, @DropRewardId);", connection, transaction);
        AddParameter(command, "@Id", SqlDbType.BigInt);
        AddParameter(command, "@MinAmount", SqlDbType.Int);
        AddParameter(command, "@MaxAmount", SqlDbType.Int);
        var chanceParameter = command.Parameters.Add("@Chance", SqlDbType.Decimal);
        chanceParameter.Precision = 9;
        chanceParameter.Scale = 2;
        AddParameter(command, "@DropRewardId", SqlDbType.BigInt);

        var nextId = 1L;
        foreach (var record in records)
        {
            var template = GetTemplateOrDefault(rewardTemplates, record.Monster.Type);
            // Mobs whose type has no bits drop get no row and use up no id.
            if (template.BitsDrop is null)
            {
                continue;
            }

            command.Parameters["@Id"].Value = nextId++;
            command.Parameters["@MinAmount"].Value = template.BitsDrop.MinAmount;
            command.Parameters["@MaxAmount"].Value = template.BitsDrop.MaxAmount;
            command.Parameters["@Chance"].Value = template.BitsDrop.Chance;
            command.Parameters["@DropRewardId"].Value = record.Id;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Config].[BitsDropReward] OFF;");
        ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Config].[BitsDropReward]', RESEED, {nextId - 1});");
        return Convert.ToInt32(nextId - 1, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Declares one parameter for each column of the Mob INSERT. Name is varchar(50), which matches
    /// the truncation in BindMobParameters.
    /// </summary>
    private static void AddMobParameters(SqlCommand command)
    {
        AddParameter(command, "@Id", SqlDbType.BigInt);
        AddParameter(command, "@Type", SqlDbType.Int);
        AddParameter(command, "@Model", SqlDbType.Int);
        command.Parameters.Add("@Name", SqlDbType.VarChar, 50);
        AddParameter(command, "@Level", SqlDbType.TinyInt);
        AddParameter(command, "@ViewRange", SqlDbType.Int);
        AddParameter(command, "@HuntRange", SqlDbType.Int);
        AddParameter(command, "@ReactionType", SqlDbType.Int);
        AddParameter(command, "@Attribute", SqlDbType.Int);
        AddParameter(command, "@Element", SqlDbType.Int);
        AddParameter(command, "@Family1", SqlDbType.Int);
        AddParameter(command, "@Family2", SqlDbType.Int);
        AddParameter(command, "@Family3", SqlDbType.Int);
        AddParameter(command, "@RespawnInterval", SqlDbType.Int);
        AddParameter(command, "@GameMapConfigId", SqlDbType.BigInt);
        AddParameter(command, "@ASValue", SqlDbType.Int);
        AddParameter(command, "@ARValue", SqlDbType.Int);
        AddParameter(command, "@ATValue", SqlDbType.Int);
        AddParameter(command, "@BLValue", SqlDbType.Int);
        AddParameter(command, "@CTValue", SqlDbType.Int);
        AddParameter(command, "@DEValue", SqlDbType.Int);
        AddParameter(command, "@DSValue", SqlDbType.Int);
        AddParameter(command, "@EVValue", SqlDbType.Int);
        AddParameter(command, "@HPValue", SqlDbType.Int);
        AddParameter(command, "@HTValue", SqlDbType.Int);
        AddParameter(command, "@MSValue", SqlDbType.Int);
        AddParameter(command, "@WSValue", SqlDbType.Int);
        AddParameter(command, "@Class", SqlDbType.Int);
        AddParameter(command, "@Coliseum", SqlDbType.Bit);
        AddParameter(command, "@ColiseumMobType", SqlDbType.Int);
        AddParameter(command, "@Round", SqlDbType.TinyInt);
        AddParameter(command, "@WeekDay", SqlDbType.Int);
        AddParameter(command, "@DeathTime", SqlDbType.DateTime);
        AddParameter(command, "@ResurrectionTime", SqlDbType.DateTime);
        AddParameter(command, "@MobObjectId", SqlDbType.Int);
    }

    /// <summary>
    /// Copies the monster's base stats plus the spawn's respawn time and map config id. The
    /// coliseum, round, weekday and object-id columns get fixed zero or false values, and both time
    /// columns get NULL.
    /// </summary>
    private static void BindMobParameters(SqlCommand command, MapMonsterMobRecord record)
    {
        var m = record.Monster;
        command.Parameters["@Id"].Value = record.Id;
        command.Parameters["@Type"].Value = m.Type;
        command.Parameters["@Model"].Value = m.Model;
        // Names longer than 50 characters are cut to their first 50 to fit the varchar(50)
        // parameter.
        command.Parameters["@Name"].Value = m.Name.Length <= 50 ? m.Name : m.Name[..50];
        command.Parameters["@Level"].Value = m.Level;
        command.Parameters["@ViewRange"].Value = m.ViewRange;
        command.Parameters["@HuntRange"].Value = m.HuntRange;
        command.Parameters["@ReactionType"].Value = m.ReactionType;
        command.Parameters["@Attribute"].Value = m.Attribute;
        command.Parameters["@Element"].Value = m.Element;
        command.Parameters["@Family1"].Value = m.Family1;
        command.Parameters["@Family2"].Value = m.Family2;
        command.Parameters["@Family3"].Value = m.Family3;
        command.Parameters["@RespawnInterval"].Value = record.RespawnSeconds;
        command.Parameters["@GameMapConfigId"].Value = record.GameMapConfigId;
        command.Parameters["@ASValue"].Value = m.ASValue;
        command.Parameters["@ARValue"].Value = m.ARValue;
        command.Parameters["@ATValue"].Value = m.ATValue;
        command.Parameters["@BLValue"].Value = m.BLValue;
        command.Parameters["@CTValue"].Value = m.CTValue;
        command.Parameters["@DEValue"].Value = m.DEValue;
        command.Parameters["@DSValue"].Value = m.DSValue;
        command.Parameters["@EVValue"].Value = m.EVValue;
        command.Parameters["@HPValue"].Value = m.HPValue;
        command.Parameters["@HTValue"].Value = m.HTValue;
        command.Parameters["@MSValue"].Value = m.MSValue;
        command.Parameters["@WSValue"].Value = m.WSValue;
        command.Parameters["@Class"].Value = m.Class;
        command.Parameters["@Coliseum"].Value = false;
        command.Parameters["@ColiseumMobType"].Value = 0;
        command.Parameters["@Round"].Value = 0;
        command.Parameters["@WeekDay"].Value = 0;
        command.Parameters["@DeathTime"].Value = DBNull.Value;
        command.Parameters["@ResurrectionTime"].Value = DBNull.Value;
        command.Parameters["@MobObjectId"].Value = 0;
    }

    /// <summary>
    /// Types with no template get the shared empty one: zero amounts and experience, no item drops
    /// and no bits drop.
    /// </summary>
    private static RewardTemplate GetTemplateOrDefault(IReadOnlyDictionary<int, RewardTemplate> templates, int monsterType)
    {
        return templates.TryGetValue(monsterType, out var template) ? template : RewardTemplate.Empty;
    }

    /// <summary>
    /// Fills only the Current counts; ImportReplace copies them into the Deleted fields of its
    /// result.
    /// </summary>
    private static MapMonsterListConfigSummary CountCurrentRows(SqlConnection connection, SqlTransaction transaction)
    {
        return new MapMonsterListConfigSummary
        {
            CurrentConfigMobCount = CountTable(connection, transaction, "[Config].[Mob]"),
            CurrentMobLocationCount = CountTable(connection, transaction, "[Config].[MobLocation]"),
            CurrentMobDropRewardCount = CountTable(connection, transaction, "[Config].[MobDropReward]"),
            CurrentMobExpRewardCount = CountTable(connection, transaction, "[Config].[MobExpReward]"),
            CurrentItemDropRewardCount = CountTable(connection, transaction, "[Config].[ItemDropReward]"),
            CurrentBitsDropRewardCount = CountTable(connection, transaction, "[Config].[BitsDropReward]"),
        };
    }

    /// <summary>
    /// Counts rows that repeat an earlier row exactly on all eight fields; a key seen n times adds
    /// n−1. For example, one key three times and another twice gives 2 + 1 = 3. Repeated rows are
    /// not rejected, and each one still expands into its own mobs.
    /// </summary>
    private static int CountDuplicateSpawnKeys(IReadOnlyList<MapMonsterSpawnGroup> groups)
    {
        return groups
            .GroupBy(x => new { x.MapId, x.MonsterType, x.X, x.Y, x.Radius, x.Count, x.RespawnSeconds, x.MoveType })
            .Where(x => x.Count() > 1)
            .Sum(x => x.Count() - 1);
    }

    /// <summary>
    /// One validated Monster row from the XML. Radius and MoveType are used only in the duplicate
    /// check.
    /// </summary>
    private sealed class MapMonsterSpawnGroup
    {
        public int MapId { get; init; }
        public int MonsterType { get; init; }
        public int X { get; init; }
        public int Y { get; init; }
        public int Radius { get; init; }
        public int Count { get; init; }
        public int RespawnSeconds { get; init; }
        public int MoveType { get; init; }
    }

    /// <summary>
    /// One individual mob to be inserted, produced by expanding a group. Its Id is reused as the
    /// key in four tables.
    /// </summary>
    private sealed class MapMonsterMobRecord
    {
        public long Id { get; init; }
        public int MapId { get; init; }
        public long GameMapConfigId { get; init; }
        public int X { get; init; }
        public int Y { get; init; }
        public int RespawnSeconds { get; init; }
        public MonsterBaseInfoRecord Monster { get; init; } = new();
    }

    private sealed class MonsterBaseInfoRecord
    {
        public int Type { get; init; }
        public int Model { get; init; }
        public string Name { get; init; } = string.Empty;
        public byte Level { get; init; }
        public int ViewRange { get; init; }
        public int HuntRange { get; init; }
        public int ReactionType { get; init; }
        public int Attribute { get; init; }
        public int Element { get; init; }
        public int Family1 { get; init; }
        public int Family2 { get; init; }
        public int Family3 { get; init; }
        public int ASValue { get; init; }
        public int ARValue { get; init; }
        public int ATValue { get; init; }
        public int BLValue { get; init; }
        public int CTValue { get; init; }
        public int DEValue { get; init; }
        public int DSValue { get; init; }
        public int EVValue { get; init; }
        public int HPValue { get; init; }
        public int HTValue { get; init; }
        public int MSValue { get; init; }
        public int WSValue { get; init; }
        public int Class { get; init; }
    }

    /// <summary>
    /// Reward values copied from an existing mob of the same type. Every property except BitsDrop
    /// and ItemDrops is init-only; those two are filled by LoadRewardTemplates after the template
    /// is created.
    /// </summary>
    private sealed class RewardTemplate
    {
        /// <summary>
        /// Handed out for every type without a template.
        /// </summary>
        public static RewardTemplate Empty { get; } = new();
        public byte DropMinAmount { get; init; }
        public byte DropMaxAmount { get; init; }
        public long TamerExperience { get; init; }
        public long DigimonExperience { get; init; }
        public short NatureExperience { get; init; }
        public short ElementExperience { get; init; }
        public short SkillExperience { get; init; }
        public BitsDropTemplate? BitsDrop { get; set; }
        public List<ItemDropTemplate> ItemDrops { get; } = [];
    }

    private sealed class ItemDropTemplate
    {
        public int ItemId { get; init; }
        public int MinAmount { get; init; }
        public int MaxAmount { get; init; }
        public decimal Chance { get; init; }
        public int Rank { get; init; }
    }

    private sealed class BitsDropTemplate
    {
        public int MinAmount { get; init; }
        public int MaxAmount { get; init; }
        public decimal Chance { get; init; }
    }

    /// <summary>
    /// Reads a child element's text as an int using invariant culture. NumberStyles.Integer accepts
    /// surrounding whitespace and a leading sign, but no thousands separators or decimals. A
    /// missing field and an unparsable field both throw, naming the row and the field.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var raw = parent.Element(elementName);
        if (raw is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        if (!int.TryParse(raw.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{raw.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Collects the first column of every row into a set, so repeated values collapse into one
    /// entry.
    /// </summary>
    private static HashSet<int> ReadIntSet(SqlConnection connection, string sql)
    {
        using var command = new SqlCommand(sql, connection);
        using var reader = command.ExecuteReader();
        var results = new HashSet<int>();
        while (reader.Read())
        {
            results.Add(Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture));
        }
        return results;
    }

    /// <summary>
    /// These three helpers turn NULL from the left joins into 0 and otherwise convert the value,
    /// throwing if it does not fit the target type.
    /// </summary>
    private static byte ReadByteOrDefault(SqlDataReader reader, string column)
    {
        return reader[column] == DBNull.Value ? (byte)0 : Convert.ToByte(reader[column], CultureInfo.InvariantCulture);
    }

    private static short ReadShortOrDefault(SqlDataReader reader, string column)
    {
        return reader[column] == DBNull.Value ? (short)0 : Convert.ToInt16(reader[column], CultureInfo.InvariantCulture);
    }

    private static long ReadLongOrDefault(SqlDataReader reader, string column)
    {
        return reader[column] == DBNull.Value ? 0L : Convert.ToInt64(reader[column], CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The plain count used by AssessDatabase, where no transaction is open.
    /// </summary>
    private static int CountTable(SqlConnection connection, string tableName)
    {
        using var command = new SqlCommand($"SELECT COUNT(*) FROM {tableName};", connection);
        var value = command.ExecuteScalar();
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Used inside ImportReplace, where a command without the open transaction would be refused.
    /// </summary>
    private static int CountTable(SqlConnection connection, SqlTransaction transaction, string tableName)
    {
        using var command = new SqlCommand($"SELECT COUNT(*) FROM {tableName};", connection, transaction);
        var value = command.ExecuteScalar();
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Runs one statement on the transaction; used for the deletes, the IDENTITY_INSERT switches
    /// and the reseeds.
    /// </summary>
    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    private static void AddParameter(SqlCommand command, string name, SqlDbType type)
    {
        command.Parameters.Add(name, type);
    }

    /// <summary>
    /// Switches IDENTITY_INSERT off on every table the import touches, one at a time. A failing
    /// statement is ignored by the empty catch, so the exception that ImportReplace rethrows is
    /// still the one that stopped the import.
    /// </summary>
    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction)
    {
        foreach (var table in new[]
        {
            "[Config].[BitsDropReward]",
            "[Config].[ItemDropReward]",
            "[Config].[MobExpReward]",
            "[Config].[MobDropReward]",
            "[Config].[MobLocation]",
            "[Config].[Mob]",
        })
        {
            try
            {
                ExecuteNonQuery(connection, transaction, $"SET IDENTITY_INSERT {table} OFF;");
            }
            catch
            {
            }
        }
    }
}
