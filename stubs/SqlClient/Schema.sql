-- Schema of the SQL Server stand-in: the tables and columns that XmlTool's SQL reads or writes.
-- [Schema].[Table] names are stored as [Schema.Table]; every Id is an identity column.

CREATE TABLE [Account.Server] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT
);
CREATE TABLE [Asset.AccessoryRoll] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ItemId] INTEGER,
    [StatusAmount] INTEGER,
    [RerollAmount] INTEGER
);
CREATE TABLE [Asset.AccessoryRollStatus] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [MinValue] INTEGER,
    [MaxValue] INTEGER,
    [AccessoryRollAssetId] INTEGER
);
CREATE TABLE [Asset.Achievement] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [QuestId] INTEGER,
    [Type] INTEGER,
    [BuffId] INTEGER
);
CREATE TABLE [Asset.ArenaDailyItemReward] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ItemId] INTEGER,
    [Amount] INTEGER,
    [RequiredCoins] INTEGER,
    [RewardId] INTEGER
);
CREATE TABLE [Asset.ArenaDailyItemRewards] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [WeekDay] INTEGER
);
CREATE TABLE [Asset.Buff] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [BuffId] INTEGER,
    [Name] TEXT,
    [DigimonSkillCode] INTEGER,
    [SkillCode] INTEGER,
    [MinLevel] INTEGER,
    [ConditionLevel] INTEGER,
    [Class] INTEGER,
    [Type] INTEGER,
    [LifeType] INTEGER,
    [TimeType] INTEGER
);
CREATE TABLE [Asset.CharacterBaseStatus] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [ASValue] INTEGER,
    [ARValue] INTEGER,
    [ATValue] INTEGER,
    [BLValue] INTEGER,
    [CTValue] INTEGER,
    [DEValue] INTEGER,
    [DSValue] INTEGER,
    [EVValue] INTEGER,
    [HPValue] INTEGER,
    [HTValue] INTEGER,
    [MSValue] INTEGER,
    [WSValue] INTEGER
);
CREATE TABLE [Asset.CharacterLevelStatus] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [Level] INTEGER,
    [ExpValue] INTEGER,
    [ASValue] INTEGER,
    [ARValue] INTEGER,
    [ATValue] INTEGER,
    [BLValue] INTEGER,
    [CTValue] INTEGER,
    [DEValue] INTEGER,
    [DSValue] INTEGER,
    [EVValue] INTEGER,
    [HPValue] INTEGER,
    [HTValue] INTEGER,
    [MSValue] INTEGER,
    [WSValue] INTEGER
);
CREATE TABLE [Asset.DeckBookInfo] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [OptionId] INTEGER,
    [Type] INTEGER,
    [Name] TEXT,
    [Explain] TEXT
);
CREATE TABLE [Asset.DeckBuff] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [GroupIdX] INTEGER,
    [GroupName] TEXT,
    [Explain] TEXT
);
CREATE TABLE [Asset.DeckBuffOption] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [GroupIdX] INTEGER,
    [Condition] INTEGER,
    [AtType] INTEGER,
    [OptionId] INTEGER,
    [Value] INTEGER,
    [Prob] INTEGER,
    [Time] INTEGER
);
CREATE TABLE [Asset.DigimonBaseInfo] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [Model] INTEGER,
    [Name] TEXT,
    [Level] INTEGER,
    [ScaleType] INTEGER,
    [Attribute] INTEGER,
    [Element] INTEGER,
    [Family1] INTEGER,
    [Family2] INTEGER,
    [Family3] INTEGER,
    [ASValue] INTEGER,
    [ARValue] INTEGER,
    [ATValue] INTEGER,
    [BLValue] INTEGER,
    [CTValue] INTEGER,
    [DEValue] INTEGER,
    [DSValue] INTEGER,
    [EVValue] INTEGER,
    [HPValue] INTEGER,
    [HTValue] INTEGER,
    [MSValue] INTEGER,
    [WSValue] INTEGER,
    [EvolutionType] INTEGER
);
CREATE TABLE [Asset.DigimonLevelStatus] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [Level] INTEGER,
    [ExpValue] INTEGER,
    [ASValue] INTEGER,
    [ARValue] INTEGER,
    [ATValue] INTEGER,
    [BLValue] INTEGER,
    [CTValue] INTEGER,
    [DEValue] INTEGER,
    [DSValue] INTEGER,
    [EVValue] INTEGER,
    [HPValue] INTEGER,
    [HTValue] INTEGER,
    [MSValue] INTEGER,
    [WSValue] INTEGER,
    [StatusId] INTEGER,
    [ScaleType] INTEGER
);
CREATE TABLE [Asset.Evolution] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [EvolutionRank] INTEGER
);
CREATE TABLE [Asset.EvolutionLine] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [EvolutionId] INTEGER,
    [Type] INTEGER,
    [SlotLevel] INTEGER,
    [UnlockLevel] INTEGER,
    [UnlockQuestId] INTEGER,
    [UnlockItemSection] INTEGER,
    [UnlockItemSectionAmount] INTEGER,
    [RequiredItem] INTEGER,
    [RequiredAmount] INTEGER
);
CREATE TABLE [Asset.EvolutionStage] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [Value] INTEGER,
    [EvolutionLineId] INTEGER
);
CREATE TABLE [Asset.ExtraEvolution] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [DigimonId] INTEGER,
    [RequiredLevel] INTEGER,
    [Price] INTEGER,
    [ExtraInfoId] INTEGER
);
CREATE TABLE [Asset.ExtraEvolutionInformation] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [IndexId] INTEGER,
    [ExtraNpcId] INTEGER
);
CREATE TABLE [Asset.ExtraEvolutionMaterial] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ItemId] INTEGER,
    [Amount] INTEGER,
    [ExtraEvolutionId] INTEGER
);
CREATE TABLE [Asset.ExtraEvolutionNpc] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [NpcId] INTEGER
);
CREATE TABLE [Asset.ExtraEvolutionRequired] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ItemId] INTEGER,
    [Amount] INTEGER,
    [ExtraEvolutionId] INTEGER
);
CREATE TABLE [Asset.ItemCraft] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [SequencialId] INTEGER,
    [ItemId] INTEGER,
    [NpcId] INTEGER,
    [SuccessRate] INTEGER,
    [Price] INTEGER,
    [Amount] INTEGER
);
CREATE TABLE [Asset.ItemCraftMaterial] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ItemId] INTEGER,
    [Amount] INTEGER,
    [ItemCraftId] INTEGER
);
CREATE TABLE [Asset.ItemInfo] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ItemId] INTEGER,
    [Name] TEXT,
    [Class] INTEGER,
    [Type] INTEGER,
    [TypeN] INTEGER,
    [ApplyValueMin] INTEGER,
    [ApplyValueMax] INTEGER,
    [ApplyElement] INTEGER,
    [Section] INTEGER,
    [SellType] INTEGER,
    [BoundType] INTEGER,
    [UseTimeType] INTEGER,
    [SkillCode] INTEGER,
    [TamerMinLevel] INTEGER,
    [TamerMaxLevel] INTEGER,
    [DigimonMinLevel] INTEGER,
    [DigimonMaxLevel] INTEGER,
    [SellPrice] INTEGER,
    [ScanPrice] INTEGER,
    [DigicorePrice] INTEGER,
    [EventPriceId] INTEGER,
    [EventPriceAmount] INTEGER,
    [UsageTimeMinutes] INTEGER,
    [Overlap] INTEGER,
    [Target] INTEGER
);
CREATE TABLE [Asset.Map] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [MapId] INTEGER,
    [Name] TEXT,
    [RegionIndex] INTEGER,
    [ResurrectionMapID] INTEGER,
    [XgConsumeType] INTEGER,
    [BattleTagUse] INTEGER,
    [Type] INTEGER
);
CREATE TABLE [Asset.MapRegion] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Index] INTEGER,
    [X] INTEGER,
    [Y] INTEGER,
    [Name] TEXT,
    [MapRegionListId] INTEGER
);
CREATE TABLE [Asset.MapRegionList] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [MapId] INTEGER,
    [Name] TEXT
);
CREATE TABLE [Asset.MonsterBaseInfo] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [Model] INTEGER,
    [Name] TEXT,
    [Level] INTEGER,
    [ViewRange] INTEGER,
    [HuntRange] INTEGER,
    [ReactionType] INTEGER,
    [Attribute] INTEGER,
    [Element] INTEGER,
    [Family1] INTEGER,
    [Family2] INTEGER,
    [Family3] INTEGER,
    [ASValue] INTEGER,
    [ARValue] INTEGER,
    [ATValue] INTEGER,
    [BLValue] INTEGER,
    [CTValue] INTEGER,
    [DEValue] INTEGER,
    [DSValue] INTEGER,
    [EVValue] INTEGER,
    [HPValue] INTEGER,
    [HTValue] INTEGER,
    [MSValue] INTEGER,
    [WSValue] INTEGER,
    [Class] INTEGER
);
CREATE TABLE [Asset.MonsterSkill] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [SkillId] INTEGER
);
CREATE TABLE [Asset.MonsterSkillInfo] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [SkillId] INTEGER,
    [MinValue] INTEGER,
    [MaxValue] INTEGER,
    [CastingTime] INTEGER,
    [Cooldown] INTEGER,
    [TargetCount] INTEGER,
    [TargetMin] INTEGER,
    [TargetMax] INTEGER,
    [UseTerms] INTEGER,
    [RangeId] INTEGER,
    [AnimationDelay] INTEGER,
    [ActiveType] INTEGER,
    [SkillType] INTEGER,
    [NoticeTime] INTEGER,
    [Type] INTEGER
);
CREATE TABLE [Asset.MonthlyEvent] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [CurrentDay] INTEGER,
    [ItemId] INTEGER,
    [ItemCount] INTEGER
);
CREATE TABLE [Asset.Npc] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [NpcId] INTEGER,
    [MapId] INTEGER
);
CREATE TABLE [Asset.NpcItem] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ItemId] INTEGER,
    [NpcAssetId] INTEGER
);
CREATE TABLE [Asset.NpcPortal] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [PortalType] INTEGER,
    [PortalCount] INTEGER,
    [NpcAssetId] INTEGER
);
CREATE TABLE [Asset.NpcPortals] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [ResourceAmount] INTEGER,
    [NpcAssetId] INTEGER,
    [ItemId] INTEGER
);
CREATE TABLE [Asset.NpcPortalsAmount] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [NpcAssetId] INTEGER
);
CREATE TABLE [Asset.Portal] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [DestinationMapId] INTEGER,
    [DestinationX] INTEGER,
    [DestinationY] INTEGER,
    [PortalIndex] INTEGER,
    [NpcId] INTEGER,
    [Type] INTEGER,
    [IsLocal] INTEGER
);
CREATE TABLE [Asset.Quest] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [QuestId] INTEGER,
    [QuestType] INTEGER,
    [TargetType] INTEGER,
    [TargetValue] INTEGER
);
CREATE TABLE [Asset.QuestCondition] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ConditionType] INTEGER,
    [ConditionId] INTEGER,
    [ConditionCount] INTEGER,
    [QuestId] INTEGER
);
CREATE TABLE [Asset.QuestEvent] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [EventId] INTEGER,
    [QuestId] INTEGER
);
CREATE TABLE [Asset.QuestGoal] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [GoalType] INTEGER,
    [GoalId] INTEGER,
    [GoalAmount] INTEGER,
    [CurTypeCount] INTEGER,
    [SubValue] INTEGER,
    [SubValueTwo] INTEGER,
    [QuestId] INTEGER
);
CREATE TABLE [Asset.QuestReward] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Reward] INTEGER,
    [RewardType] INTEGER,
    [QuestId] INTEGER
);
CREATE TABLE [Asset.QuestRewardObject] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Reward] INTEGER,
    [Amount] INTEGER,
    [QuestRewardId] INTEGER
);
CREATE TABLE [Asset.QuestSupply] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ItemId] INTEGER,
    [Amount] INTEGER,
    [QuestId] INTEGER
);
CREATE TABLE [Asset.SkillCode] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [SkillCode] INTEGER,
    [Comment] TEXT
);
CREATE TABLE [Asset.SkillCodeApply] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [Attribute] INTEGER,
    [Value] INTEGER,
    [AdditionalValue] INTEGER,
    [SkillCodeAssetId] INTEGER,
    [IncreaseValue] INTEGER,
    [Chance] INTEGER
);
CREATE TABLE [Asset.SkillInfo] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [SkillId] INTEGER,
    [Name] TEXT,
    [DSUsage] INTEGER,
    [HPUsage] INTEGER,
    [Value] INTEGER,
    [CastingTime] INTEGER,
    [Cooldown] INTEGER,
    [MaxLevel] INTEGER,
    [RequiredPoints] INTEGER,
    [Target] INTEGER,
    [AreaOfEffect] INTEGER,
    [AoEMinDamage] INTEGER,
    [AoEMaxDamage] INTEGER,
    [Range] INTEGER,
    [UnlockLevel] INTEGER,
    [MemoryChips] INTEGER,
    [FirstConditionCode] INTEGER,
    [SecondConditionCode] INTEGER,
    [ThirdConditionCode] INTEGER,
    [Type] INTEGER,
    [Description] TEXT,
    [FamilyType] INTEGER,
    [SkillType] INTEGER
);
CREATE TABLE [Asset.StatusApply] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [StageValue] INTEGER,
    [ApplyValue] INTEGER
);
CREATE TABLE [Asset.TamerSkill] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [SkillId] INTEGER,
    [SkillCode] INTEGER,
    [Duration] INTEGER,
    [BuffId] INTEGER,
    [Type] INTEGER
);
CREATE TABLE [Asset.TimeEvent] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [CurrentReward] INTEGER,
    [ItemId] INTEGER,
    [ItemCount] INTEGER,
    [RewardIndex] INTEGER
);
CREATE TABLE [Asset.Xai] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ItemId] INTEGER,
    [XGauge] INTEGER,
    [XCrystals] INTEGER
);
CREATE TABLE [Character.EncyclopediaEvolutions] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [DigimonBaseType] INTEGER
);
CREATE TABLE [Config.BitsDropReward] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [MinAmount] INTEGER,
    [MaxAmount] INTEGER,
    [Chance] REAL,
    [DropRewardId] INTEGER
);
CREATE TABLE [Config.ItemDropReward] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ItemId] INTEGER,
    [MinAmount] INTEGER,
    [MaxAmount] INTEGER,
    [Chance] REAL,
    [DropRewardId] INTEGER,
    [Rank] INTEGER
);
CREATE TABLE [Config.Map] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [MapId] INTEGER
);
CREATE TABLE [Config.Mob] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER,
    [Model] INTEGER,
    [Name] TEXT,
    [Level] INTEGER,
    [ViewRange] INTEGER,
    [HuntRange] INTEGER,
    [ReactionType] INTEGER,
    [Attribute] INTEGER,
    [Element] INTEGER,
    [Family1] INTEGER,
    [Family2] INTEGER,
    [Family3] INTEGER,
    [RespawnInterval] INTEGER,
    [GameMapConfigId] INTEGER,
    [ASValue] INTEGER,
    [ARValue] INTEGER,
    [ATValue] INTEGER,
    [BLValue] INTEGER,
    [CTValue] INTEGER,
    [DEValue] INTEGER,
    [DSValue] INTEGER,
    [EVValue] INTEGER,
    [HPValue] INTEGER,
    [HTValue] INTEGER,
    [MSValue] INTEGER,
    [WSValue] INTEGER,
    [Class] INTEGER,
    [Coliseum] INTEGER,
    [ColiseumMobType] INTEGER,
    [Round] INTEGER,
    [WeekDay] INTEGER,
    [DeathTime] TEXT,
    [ResurrectionTime] TEXT,
    [MobObjectId] INTEGER
);
CREATE TABLE [Config.MobDropReward] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [MinAmount] INTEGER,
    [MaxAmount] INTEGER,
    [MobId] INTEGER
);
CREATE TABLE [Config.MobExpReward] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [TamerExperience] INTEGER,
    [DigimonExperience] INTEGER,
    [NatureExperience] INTEGER,
    [ElementExperience] INTEGER,
    [SkillExperience] INTEGER,
    [MobId] INTEGER
);
CREATE TABLE [Config.MobLocation] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [MobConfigId] INTEGER,
    [MapId] INTEGER,
    [X] INTEGER,
    [Y] INTEGER,
    [Z] REAL
);
CREATE TABLE [Digimon.Digimon] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [BaseType] INTEGER,
    [CurrentType] INTEGER
);
CREATE TABLE [Digimon.Evolution] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type] INTEGER
);
