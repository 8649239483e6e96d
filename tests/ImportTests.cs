/*
 * Each fact seeds a fresh TestDatabase with rows the fixture does not hold, runs one profile's
 * import with database.Import, and checks the log line's counts against those seeds. Rows are read
 * back as colon-joined strings ordered by Id, so one assertion checks the generated ids, the
 * parent links and the values together. A NULL in any joined column makes SQLite's || give NULL
 * for the whole row, which is why nullable columns are wrapped in IFNULL. The theory at the end
 * repeats a part-way failure for thirteen profiles.
 */
namespace XmlTool.Tests;

/// <summary>
/// Import from the window for the replace importers: the tables hold the fixture package's rows,
/// linked parent to child, the counts shown match, and a failure part way changes nothing.
/// </summary>
public class ImportTests
{
    [Fact]
    public void Monster_replaces_base_skill_and_skill_info_rows()
    {
        var database = new TestDatabase();
        // Explicit Id 5 and one row in each of the three tables give the "Deleted base 1, skill 1,
        // skill info 1" counts.
        database.Execute("INSERT INTO [Asset].[MonsterBaseInfo] ([Id], [Type]) VALUES (5, 5);");
        database.Execute("INSERT INTO [Asset].[MonsterSkill] ([Type], [SkillId]) VALUES (5, 1);");
        database.Execute("INSERT INTO [Asset].[MonsterSkillInfo] ([SkillId], [Type]) VALUES (1, 5);");

        var log = database.Import("Monster");

        Assert.Contains("Monster import complete. Deleted base 1, skill 1, skill info 1. Inserted base 2, skill 3, skill info 3.", log);
        // Base info ids are 1001 and 1002, the same as the types, rather than being generated from
        // 1; the sequence check at the end relies on this.
        Assert.Equal(["1001:1001:Goburimon:5:300", "1002:1002:Monster_1002:12:900"],
            database.Column("SELECT [Id] || ':' || [Type] || ':' || [Name] || ':' || [Level] || ':' || [HPValue] FROM [Asset].[MonsterBaseInfo] ORDER BY [Id];"));
        // MonsterSkill ids are generated from 1 in file order while Type holds the monster: 1001
        // owns skills 7001 and 7002, and 1002 owns 7003, which is the "skill 3" of the log.
        Assert.Equal(["1:1001:7001", "2:1001:7002", "3:1002:7003"],
            database.Column("SELECT [Id] || ':' || [Type] || ':' || [SkillId] FROM [Asset].[MonsterSkill] ORDER BY [Id];"));
        // SkillInfo rows follow the same order and repeat each skill's monster in Type; only the
        // first row carries a non-zero TargetCount and AnimationDelay.
        Assert.Equal(["1:7001:1001:255:1.24", "2:7002:1001:0:0", "3:7003:1002:0:0"],
            database.Column("SELECT [Id] || ':' || [SkillId] || ':' || [Type] || ':' || [TargetCount] || ':' || [AnimationDelay] FROM [Asset].[MonsterSkillInfo] ORDER BY [Id];"));
        // The stand-in keeps the identity seed in sqlite_sequence: the next MonsterBaseInfo id follows the highest XML id.
        Assert.Equal(["1002"], database.Column("SELECT [seq] FROM sqlite_sequence WHERE [name] = 'Asset.MonsterBaseInfo';"));
    }

    [Fact]
    public void Buff_replaces_the_table_with_ids_in_file_order()
    {
        var database = new TestDatabase();
        // The old BuffId 999 is not in the fixture, so its absence below shows the table was
        // emptied rather than merged.
        database.Execute("INSERT INTO [Asset].[Buff] ([BuffId], [Name]) VALUES (999, 'Old');");

        var log = database.Import("Buff");

        Assert.Contains("Buff import complete. Deleted 1, inserted 2.", log);
        // Ids 1 and 2 follow the file order of BuffIds 101 and 102, and each row has its own
        // SkillCode.
        Assert.Equal(["1:101:Attack Up:5001", "2:102:Defense Up:5002"],
            database.Column("SELECT [Id] || ':' || [BuffId] || ':' || [Name] || ':' || [SkillCode] FROM [Asset].[Buff] ORDER BY [Id];"));
    }

    [Fact]
    public void Skill_links_apply_rows_to_their_skill_code_and_clamps_bad_invoke_rates()
    {
        var database = new TestDatabase();
        // One SkillInfo row, one TamerSkill row and nothing in SkillCode or SkillCodeApply give
        // the deleted counts 1, 0, 0 and 1 in the log.
        database.Execute("INSERT INTO [Asset].[SkillInfo] ([SkillId]) VALUES (1);");
        database.Execute("INSERT INTO [Asset].[TamerSkill] ([SkillId]) VALUES (1);");

        var log = database.Import("Skill");

        Assert.Contains("Skill import complete. Deleted SkillInfo 1, SkillCode 0, SkillCodeApply 0, TamerSkill 1. Inserted SkillInfo 2, SkillCode 2, SkillCodeApply 6, TamerSkill 2. AreaCheck client-only rows 1.", log);
        Assert.Equal(["1:1000101:100:0:0:5:300", "2:1000102:120:3:0:5:300"],
            database.Column("SELECT [Id] || ':' || [SkillId] || ':' || [FirstConditionCode] || ':' || [SecondConditionCode] || ':' || [ThirdConditionCode] || ':' || [Cooldown] || ':' || [Range] FROM [Asset].[SkillInfo] ORDER BY [Id];"));
        // SkillCode ids 1 and 2 are the SkillCodeAssetId values that the apply rows below point
        // at.
        Assert.Equal(["1:1000101", "2:1000102"], database.Column("SELECT [Id] || ':' || [SkillCode] FROM [Asset].[SkillCode] ORDER BY [Id];"));
        // There are three apply rows per skill code, ids 1 to 3 under code 1 and ids 4 to 6 under
        // code 2; every Chance lies within 0 to 100, the range that the clamping in the test name
        // keeps.
        Assert.Equal(["1:1:100", "2:1:26", "3:1:0", "4:2:100", "5:2:0", "6:2:0"],
            database.Column("SELECT [Id] || ':' || [SkillCodeAssetId] || ':' || [Chance] FROM [Asset].[SkillCodeApply] ORDER BY [Id];"));
        // TamerSkill takes its SkillCode and BuffId values from the file; BuffIds 101 and 102 are
        // the same ones the Buff fixture holds.
        Assert.Equal(["1:8000001:30:101", "2:8000002:30:102"],
            database.Column("SELECT [Id] || ':' || [SkillCode] || ':' || [Duration] || ':' || [BuffId] FROM [Asset].[TamerSkill] ORDER BY [Id];"));
    }

    [Fact]
    public void DMBase_replaces_status_apply_and_only_the_level_rows_of_the_file_types()
    {
        var database = new TestDatabase();
        database.Execute("INSERT INTO [Asset].[StatusApply] ([StageValue], [ApplyValue]) VALUES (9, 999);");
        // 80001 is in the file and 80099 is not, so only the 80001 level row counts toward "Tamer
        // level deleted 1".
        database.Execute("INSERT INTO [Asset].[CharacterLevelStatus] ([Type], [Level]) VALUES (80001, 1), (80099, 1);");
        // Likewise 80014 is replaced and 80099 is kept, giving "Tamer base deleted 1".
        database.Execute("INSERT INTO [Asset].[CharacterBaseStatus] ([Type]) VALUES (80014), (80099);");
        database.Execute("INSERT INTO [Asset].[DigimonLevelStatus] ([Type], [Level]) VALUES (31001, 5);");

        var log = database.Import("DMBase");

        // StatusApply is emptied whole, while the tamer and digimon status tables lose only the
        // rows whose Type the file contains.
        Assert.Contains("DMBase import complete. StatusApply deleted 1, inserted 3. Tamer base deleted 1, inserted 2. Tamer level deleted 1, inserted 3. Digimon level deleted 1, inserted 2.", log);
        Assert.Equal(["1:1:100", "2:2:120", "3:3:150"], database.Column("SELECT [Id] || ':' || [StageValue] || ':' || [ApplyValue] FROM [Asset].[StatusApply] ORDER BY [Id];"));
        // The kept 80099 row has null HP and MS values, shown as empty fields through IFNULL;
        // without IFNULL the whole string would be NULL.
        Assert.Equal(["80001:100:550", "80014:90:580", "80099::"],
            database.Column("SELECT [Type] || ':' || IFNULL([HPValue], '') || ':' || IFNULL([MSValue], '') FROM [Asset].[CharacterBaseStatus] ORDER BY [Type];"));
        // 80001 level 1 appears once, so the seeded row was replaced rather than duplicated.
        Assert.Equal(["80001:1:10", "80001:2:25", "80014:1:10", "80099:1:"],
            database.Column("SELECT [Type] || ':' || [Level] || ':' || IFNULL([ExpValue], '') FROM [Asset].[CharacterLevelStatus] ORDER BY [Type], [Level];"));
        // The seeded level 5 of 31001 is gone and levels 1 and 2 stand in its place, since 31001
        // is in the file.
        Assert.Equal(["31001:1:1001:1", "31001:2:1002:1"],
            database.Column("SELECT [Type] || ':' || [Level] || ':' || [StatusId] || ':' || [ScaleType] FROM [Asset].[DigimonLevelStatus] ORDER BY [Level];"));
    }

    [Fact]
    public void DigimonEvo_links_lines_to_evolutions_and_stages_to_lines()
    {
        var database = new TestDatabase();
        database.Execute("INSERT INTO [Asset].[Evolution] ([Type]) VALUES (99);");

        var log = database.Import("DigimonEvo");

        Assert.Contains("DigimonEvo import complete. Deleted evolution 1, line 0, stage 0. Inserted evolution 2, line 3, stage 3. BattleEvo rows left client-side: 1.", log);
        Assert.Equal(["1:31001:1", "2:32001:2"], database.Column("SELECT [Id] || ':' || [Type] || ':' || [EvolutionRank] FROM [Asset].[Evolution] ORDER BY [Id];"));
        Assert.Equal(["1:1:31001:1", "2:1:31002:2", "3:2:32001:1"],
            database.Column("SELECT [Id] || ':' || [EvolutionId] || ':' || [Type] || ':' || [SlotLevel] FROM [Asset].[EvolutionLine] ORDER BY [Id];"));
        Assert.Equal(["1:1:31002:196610", "2:2:31003:65539", "3:2:31004:65540"],
            database.Column("SELECT [Id] || ':' || [EvolutionLineId] || ':' || [Type] || ':' || [Value] FROM [Asset].[EvolutionStage] ORDER BY [Id];"));
    }

    [Fact]
    public void Digimon_Book_adds_the_none_option_and_three_options_per_deck()
    {
        var database = new TestDatabase();
        // One old DeckBuff row and empty DeckBookInfo and DeckBuffOption tables give the deleted
        // counts 0, 1 and 0.
        database.Execute("INSERT INTO [Asset].[DeckBuff] ([GroupIdX], [GroupName]) VALUES (7, 'Old');");

        var log = database.Import("Digimon_Book");

        Assert.Contains("Digimon_Book import complete. Deleted DeckBookInfo 0, DeckBuff 1, DeckBuffOption 0. Inserted DeckBookInfo 3, DeckBuff 2, DeckBuffOption 6.", log);
        // DeckBookInfo begins with OptionId 0 named None ahead of the two options from the file,
        // which makes three rows.
        Assert.Equal(["1:0:None", "2:1:Attack", "3:2:Defense"], database.Column("SELECT [Id] || ':' || [OptionId] || ':' || [Name] FROM [Asset].[DeckBookInfo] ORDER BY [Id];"));
        Assert.Equal(["1:1:Royal Knights", "2:2:Olympos"], database.Column("SELECT [Id] || ':' || [GroupIdX] || ':' || [GroupName] FROM [Asset].[DeckBuff] ORDER BY [Id];"));
        // Ordered by Id, deck 1 has one real option padded with two all-zero rows and deck 2 has
        // three real ones, so each deck ends up with exactly three.
        Assert.Equal(["1:1:0:1:10:0:0", "1:0:0:0:0:0:0", "1:0:0:0:0:0:0", "2:3:1:2:15:50:30", "2:3:1:2:5:50:30", "2:2:2:3:7:0:0"],
            database.Column("SELECT [GroupIdX] || ':' || [Condition] || ':' || [AtType] || ':' || [OptionId] || ':' || [Value] || ':' || [Prob] || ':' || [Time] FROM [Asset].[DeckBuffOption] ORDER BY [Id];"));
    }

    [Fact]
    public void ExtraExchange_links_npcs_information_evolutions_and_materials()
    {
        var database = new TestDatabase();
        // Two old materials are the only seeded rows, which is the "material 2" in the deleted
        // counts.
        database.Execute("INSERT INTO [Asset].[ExtraEvolutionMaterial] ([ItemId]) VALUES (1), (2);");

        var log = database.Import("ExtraExchange");

        Assert.Contains("ExtraExchange import complete. Deleted npc 0, info 0, evolution 0, material 2, required 0. Inserted npc 2, info 2, evolution 3, material 3, required 1.", log);
        Assert.Equal(["1:90001", "2:90002"], database.Column("SELECT [Id] || ':' || [NpcId] FROM [Asset].[ExtraEvolutionNpc] ORDER BY [Id];"));
        // Each information row links to the generated id of its NPC: 1 to 1 and 2 to 2.
        Assert.Equal(["1:1:1", "2:2:2"], database.Column("SELECT [Id] || ':' || [IndexId] || ':' || [ExtraNpcId] FROM [Asset].[ExtraEvolutionInformation] ORDER BY [Id];"));
        // Evolutions 1 and 2 belong to information 1, and evolution 3 belongs to information 2.
        Assert.Equal(["1:31001:25:100000:1", "2:32001:41:250000:1", "3:33001:1:0:2"],
            database.Column("SELECT [Id] || ':' || [DigimonId] || ':' || [RequiredLevel] || ':' || [Price] || ':' || [ExtraInfoId] FROM [Asset].[ExtraEvolution] ORDER BY [Id];"));
        // Materials point at evolution ids, two for evolution 1 and one for evolution 2; evolution
        // 3 has none, and only evolution 1 has a required item.
        Assert.Equal(["1:7001:2:1", "2:7002:1:1", "3:7003:5:2"], database.Column("SELECT [Id] || ':' || [ItemId] || ':' || [Amount] || ':' || [ExtraEvolutionId] FROM [Asset].[ExtraEvolutionMaterial] ORDER BY [Id];"));
        Assert.Equal(["1:7100:1:1"], database.Column("SELECT [Id] || ':' || [ItemId] || ':' || [Amount] || ':' || [ExtraEvolutionId] FROM [Asset].[ExtraEvolutionRequired];"));
    }

    [Fact]
    public void Achieve_replaces_the_achievements_and_leaves_the_header_client_side()
    {
        var database = new TestDatabase();
        // Two old achievements, with QuestIds 999 and 998, give "Deleted 2".
        database.Execute("INSERT INTO [Asset].[Achievement] ([QuestId]) VALUES (999), (998);");

        var log = database.Import("Achieve");

        // The two header rows are only counted: the full comparison below shows the table holds
        // just the three achievements.
        Assert.Contains("Achieve import complete. Deleted 2, inserted 3. Header rows left client-side: 2.", log);
        Assert.Equal(["1:10:1:0", "2:20:2:101", "3:30:1:102"],
            database.Column("SELECT [Id] || ':' || [QuestId] || ':' || [Type] || ':' || [BuffId] FROM [Asset].[Achievement] ORDER BY [Id];"));
    }

    [Fact]
    public void Event_keeps_day_and_slot_numbers_of_the_non_empty_rewards()
    {
        var database = new TestDatabase();
        // One old time reward and no monthly rows give the deleted counts 0 and 1.
        database.Execute("INSERT INTO [Asset].[TimeEvent] ([ItemId]) VALUES (1);");

        var log = database.Import("Event");

        Assert.Contains("Event import complete. Deleted monthly 0, time reward 1. Inserted monthly 2, time reward 3.", log);
        // CurrentDay keeps the day numbers 1 and 3 rather than renumbering them, so the empty day
        // between them leaves a gap.
        Assert.Equal(["1:1:5001:1", "2:3:5003:3"], database.Column("SELECT [Id] || ':' || [CurrentDay] || ':' || [ItemId] || ':' || [ItemCount] FROM [Asset].[MonthlyEvent] ORDER BY [Id];"));
        // RewardIndex does the same within a CurrentReward group: group 0 keeps slots 1 and 3, and
        // group 1 keeps slot 1.
        Assert.Equal(["1:0:1:6001", "2:0:3:6003", "3:1:1:6002"],
            database.Column("SELECT [Id] || ':' || [CurrentReward] || ':' || [RewardIndex] || ':' || [ItemId] FROM [Asset].[TimeEvent] ORDER BY [Id];"));
    }

    [Fact]
    public void InfiniteWar_groups_rewards_by_week_day()
    {
        var database = new TestDatabase();
        // A lone old group for WeekDay 6 and no reward rows give "Deleted groups 1, reward rows
        // 0".
        database.Execute("INSERT INTO [Asset].[ArenaDailyItemRewards] ([WeekDay]) VALUES (6);");

        var log = database.Import("InfiniteWar");

        Assert.Contains("InfiniteWar import complete. Deleted groups 1, reward rows 0. Inserted groups 2, reward rows 3.", log);
        // Groups take their ids in file order, with WeekDay 3 first, and are not sorted by day.
        Assert.Equal(["1:3", "2:1"], database.Column("SELECT [Id] || ':' || [WeekDay] FROM [Asset].[ArenaDailyItemRewards] ORDER BY [Id];"));
        // RewardId is the generated group id: group 1 (WeekDay 3) gets items 8001 and 8003, and
        // group 2 (WeekDay 1) gets 8002.
        Assert.Equal(["1:8001:10:1", "2:8002:20:2", "3:8003:30:1"],
            database.Column("SELECT [Id] || ':' || [ItemId] || ':' || [RequiredCoins] || ':' || [RewardId] FROM [Asset].[ArenaDailyItemReward] ORDER BY [Id];"));
    }

    [Fact]
    public void ItemList_links_crafts_materials_and_accessory_rolls()
    {
        var database = new TestDatabase();
        // ItemInfo and Xai each hold one old row, and these are the only non-zero deleted counts.
        database.Execute("INSERT INTO [Asset].[ItemInfo] ([ItemId]) VALUES (1);");
        database.Execute("INSERT INTO [Asset].[Xai] ([ItemId]) VALUES (1);");

        var log = database.Import("ItemList");

        Assert.Contains("ItemList import complete. Deleted ItemInfo 1, ItemCraft 0, ItemCraftMaterial 0, AccessoryRoll 0, AccessoryRollStatus 0, Xai 1. Inserted ItemInfo 3, ItemCraft 2, ItemCraftMaterial 2, AccessoryRoll 1, AccessoryRollStatus 2, Xai 2.", log);
        Assert.Equal(["1:5001:Potion:10:99:1", "2:5002:Ether:20:99:0", "3:5003:Sword:0:0:3"],
            database.Column("SELECT [Id] || ':' || [ItemId] || ':' || [Name] || ':' || [SellPrice] || ':' || [Overlap] || ':' || [Target] FROM [Asset].[ItemInfo] ORDER BY [Id];"));
        // SequencialId numbers the crafts 1 and 2 in file order, alongside the generated Id.
        Assert.Equal(["1:1:5003:90010:50", "2:2:5002:90010:100"],
            database.Column("SELECT [Id] || ':' || [SequencialId] || ':' || [ItemId] || ':' || [NpcId] || ':' || [SuccessRate] FROM [Asset].[ItemCraft] ORDER BY [Id];"));
        // Both materials point at craft 1, so crafting 5003 takes two of 5001 and one of 5002,
        // while craft 2 has no materials.
        Assert.Equal(["1:5001:2:1", "2:5002:1:1"], database.Column("SELECT [Id] || ':' || [ItemId] || ':' || [Amount] || ':' || [ItemCraftId] FROM [Asset].[ItemCraftMaterial] ORDER BY [Id];"));
        Assert.Equal(["1:5003:2:1"], database.Column("SELECT [Id] || ':' || [ItemId] || ':' || [StatusAmount] || ':' || [RerollAmount] FROM [Asset].[AccessoryRoll];"));
        // Both statuses belong to accessory roll 1, the roll for item 5003.
        Assert.Equal(["1:1:5:10:1", "2:4:1:3:1"], database.Column("SELECT [Id] || ':' || [Type] || ':' || [MinValue] || ':' || [MaxValue] || ':' || [AccessoryRollAssetId] FROM [Asset].[AccessoryRollStatus] ORDER BY [Id];"));
        Assert.Equal(["1:5004:3", "2:5005:5"], database.Column("SELECT [Id] || ':' || [ItemId] || ':' || [XCrystals] FROM [Asset].[Xai] ORDER BY [Id];"));
    }

    [Fact]
    public void Quest_preview_shows_the_table_counts_before_and_after_the_import()
    {
        var database = new TestDatabase();
        // Three quests and one goal are the counts the first preview must show as Current values
        // before anything is imported.
        database.Execute("INSERT INTO [Asset].[Quest] ([QuestId]) VALUES (1), (2), (3);");
        database.Execute("INSERT INTO [Asset].[QuestGoal] ([QuestId]) VALUES (1);");
        using var driver = new FormDriver(FormDriver.Config(FormDriver.FixtureRoot, database.ConnectionString));
        driver.Select("Quest");

        // The three presses run in order: the first preview reads the seeded tables, the import
        // replaces them, and the second preview reads what the import wrote.
        var before = driver.Press("previewButton");
        var import = driver.Press("importButton");
        var after = driver.Press("previewButton");

        Assert.Contains("CurrentQuestCount: 3, CurrentConditionCount: 0, CurrentGoalCount: 1, CurrentRewardCount: 0, CurrentRewardObjectCount: 0, CurrentSupplyCount: 0, CurrentEventCount: 0,", before);
        Assert.Contains("Quest import complete. Deleted quests 3, conditions 0, goals 1, rewards 0, reward objects 0, supplies 0, events 0. Inserted quests 2, conditions 1, goals 2, rewards 3, reward objects 3, supplies 1, events 1.", import);
        // Each Current count after the import equals the matching inserted count in the import
        // line.
        Assert.Contains("CurrentQuestCount: 2, CurrentConditionCount: 1, CurrentGoalCount: 2, CurrentRewardCount: 3, CurrentRewardObjectCount: 3, CurrentSupplyCount: 1, CurrentEventCount: 1,", after);
        Assert.Equal(["1:1001:0:90001", "2:1002:1:0"], database.Column("SELECT [Id] || ':' || [QuestId] || ':' || [QuestType] || ':' || [TargetValue] FROM [Asset].[Quest] ORDER BY [Id];"));
        Assert.Equal(["1:1:1"], database.Column("SELECT [Id] || ':' || [ConditionId] || ':' || [QuestId] FROM [Asset].[QuestCondition];"));
        Assert.Equal(["1:0:1001:1", "2:3:5001:2"], database.Column("SELECT [Id] || ':' || [GoalType] || ':' || [GoalId] || ':' || [QuestId] FROM [Asset].[QuestGoal] ORDER BY [Id];"));
        // Quest 1 gets rewards 1 and 2, and quest 2 gets reward 3; the three reward objects link
        // one to one with those reward ids.
        Assert.Equal(["1:0:1", "2:2:1", "3:5:2"], database.Column("SELECT [Id] || ':' || [RewardType] || ':' || [QuestId] FROM [Asset].[QuestReward] ORDER BY [Id];"));
        Assert.Equal(["1:0:500:1", "2:5002:3:2", "3:9:1:3"], database.Column("SELECT [Id] || ':' || [Reward] || ':' || [Amount] || ':' || [QuestRewardId] FROM [Asset].[QuestRewardObject] ORDER BY [Id];"));
        Assert.Equal(["1:5001:1:1"], database.Column("SELECT [Id] || ':' || [ItemId] || ':' || [Amount] || ':' || [QuestId] FROM [Asset].[QuestSupply];"));
        Assert.Equal(["1:7:1"], database.Column("SELECT [Id] || ':' || [EventId] || ':' || [QuestId] FROM [Asset].[QuestEvent];"));
    }

    /// <summary>
    /// The table the import writes last loses a column, so the import fails after it has emptied
    /// and refilled the first table; the rollback must bring that table's old row back.
    /// </summary>
    [Theory]
    [InlineData("Monster", "[Asset].[MonsterBaseInfo]", "[Asset].[MonsterSkillInfo]")]
    [InlineData("Buff", "[Asset].[Buff]", "[Asset].[Buff]")]
    [InlineData("Skill", "[Asset].[SkillInfo]", "[Asset].[TamerSkill]")]
    [InlineData("DMBase", "[Asset].[StatusApply]", "[Asset].[DigimonLevelStatus]")]
    [InlineData("DigimonEvo", "[Asset].[Evolution]", "[Asset].[EvolutionStage]")]
    [InlineData("Digimon_Book", "[Asset].[DeckBookInfo]", "[Asset].[DeckBuffOption]")]
    [InlineData("ExtraExchange", "[Asset].[ExtraEvolutionNpc]", "[Asset].[ExtraEvolutionRequired]")]
    [InlineData("Achieve", "[Asset].[Achievement]", "[Asset].[Achievement]")]
    [InlineData("Event", "[Asset].[MonthlyEvent]", "[Asset].[TimeEvent]")]
    [InlineData("InfiniteWar", "[Asset].[ArenaDailyItemRewards]", "[Asset].[ArenaDailyItemReward]")]
    [InlineData("ItemList", "[Asset].[ItemInfo]", "[Asset].[Xai]")]
    [InlineData("Quest", "[Asset].[Quest]", "[Asset].[QuestEvent]")]
    [InlineData("MapList", "[Asset].[Map]", "[Asset].[Map]")]
    public void Import_that_fails_part_way_leaves_the_tables_as_they_were(string profile, string firstTable, string lastTable)
    {
        var database = new TestDatabase();
        // Dropping the table also drops any rows it held, so the only old row present when the
        // import starts is the one seeded next.
        database.Execute($"DROP TABLE {lastTable}; CREATE TABLE {lastTable} ([Id] INTEGER PRIMARY KEY, [Type] INTEGER);");
        // Id 77 differs from the ids the facts above show the imports writing, so it can only be
        // there if the old row survived. The seeding runs after the rebuild. So when the first and
        // last table are the same (Buff, Achieve, MapList), the row lands in the two-column table
        // that then makes the import fail.
        database.Execute($"INSERT INTO {firstTable} ([Id]) VALUES (77);");

        var log = database.Import(profile);

        Assert.Contains($"{profile} import failed:", log);
        // The exact single-element list also fails if any row the import wrote to the first table
        // was left behind.
        Assert.Equal(["77"], database.Column($"SELECT [Id] FROM {firstTable};"));
    }
}
