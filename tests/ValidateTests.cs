namespace XmlTool.Tests;

/// <summary>
/// Validate on each profile from the window, as the button runs it: the summary shown is the
/// counts of the profile's fixture package, and each parser's rule against bad data holds.
/// </summary>
public class ValidateTests
{
    [Theory]
    [InlineData("Digimon_List", "RecordCount: 3,")]
    [InlineData("Monster", "MonsterRecordCount: 2, MonsterSkillRecordCount: 3,")]
    [InlineData("Buff", "RecordCount: 2,")]
    [InlineData("Achieve", "RecordCount: 3, HeaderRecordCount: 2,")]
    [InlineData("DigimonEvo", "EvolutionRecordCount: 2, EvolutionLineRecordCount: 3, EvolutionStageRecordCount: 3, BattleEvolutionRecordCount: 1,")]
    [InlineData("Digimon_Book", "BookInfoXmlRecordCount: 2, SyntheticBookInfoCount: 1, DeckBuffRecordCount: 2, DeckBuffOptionRecordCount: 6, EncyclopediaExceptionRecordCount: 1, DeckCompositionRecordCount: 2,")]
    [InlineData("DMBase", "RecordCount: 3, TamerBaseStatusRecordCount: 2, TamerLevelStatusRecordCount: 3, DigimonLevelStatusRecordCount: 2,")]
    [InlineData("Event", "MonthlyRecordCount: 2, TimeRewardGroupCount: 2, IgnoredTimeRewardGroupCount: 0, TimeRewardRecordCount: 3,")]
    [InlineData("ExtraExchange", "NpcRecordCount: 2, InformationRecordCount: 2, EvolutionRecordCount: 3, MaterialRecordCount: 3, RequiredRecordCount: 1,")]
    [InlineData("InfiniteWar", "DayGroupCount: 2, ThresholdRowCount: 3, RewardItemCount: 3, ClientOnlyStageCount: 2, ClientOnlySummonCount: 1, ClientOnlyRankRewardCount: 3, ClientOnlyAwardNpcCount: 1,")]
    [InlineData("ItemList", "ItemInfoCount: 3, ItemCraftCount: 2, ItemCraftMaterialCount: 2, AccessoryRollCount: 1, AccessoryRollStatusCount: 2, XaiCount: 2,")]
    [InlineData("MapList", "RecordCount: 3,")]
    [InlineData("MapMonsterList", "SpawnRecordCount: 4, ExpandedMobRecordCount: 9, DistinctMapCount: 2, DistinctMonsterTypeCount: 2, DuplicateSpawnKeyCount: 1,")]
    [InlineData("MapNpc", "XmlRecordCount: 4, ImportableRecordCount: 3, IgnoredInvalidMapCount: 1, DistinctMapCount: 2,")]
    [InlineData("MapPortal", "PortalGroupCount: 2, XmlPortalCount: 4, DuplicatePortalIdCount: 0, PortalCountMismatchGroupCount: 1, DistinctSourceMapCount: 2, DistinctDestinationMapCount: 3, LocalPortalCount: 1, IgnoredInvalidDestinationPortalCount: 1,")]
    [InlineData("MapRegion", "MapGroupCount: 2, RegionCount: 3, DistinctMapCount: 2,")]
    [InlineData("Npc", "NpcRecordCount: 3, IgnoredNoMapNpcCount: 1, IgnoredEmptyPortalCount: 1, DistinctNpcCount: 3, DistinctMapCount: 2, ShopNpcCount: 1, TradeItemCount: 2, PortalNpcCount: 1, PortalEntryCount: 2, PortalRequirementCount: 3, ModelInfoCount: 2, NpcEventCount: 1,")]
    [InlineData("Quest", "QuestCount: 2, ConditionCount: 1, GoalCount: 2, RewardCount: 3, RewardObjectCount: 3, SupplyCount: 1, EventCount: 1, UnsupportedRewardTypeCount: 1,")]
    [InlineData("Skill", "SkillInfoCount: 2, SkillCodeCount: 2, SkillCodeApplyCount: 6, TamerSkillCount: 2, AreaCheckCount: 1, InvalidInvokeRateCount: 2, IgnoredMemorySkillCount: 1,")]
    [InlineData("MapObject", "MapGroupCount: 2, ObjectBucketCount: 3, MapObjectCount: 4, FactorCount: 3, DistinctMapCount: 2, DistinctObjectIdCount: 2,")]
    [InlineData("Reward", "RewardCount: 3, DistinctRewardIdCount: 2, DuplicateRewardIdWithinServerCount: 0, DistinctItemCodeCount: 3, MissingItemInfoCount: 0, DateRange: 2020-01-01 00:00:00 to 2090-01-01 00:00:00, ActiveRewardCount: 1, FutureRewardCount: 1, ExpiredRewardCount: 1,")]
    [InlineData("Ride", "OpenInfoCount: 3, EmptyOpenInfoSlotCount: 1, InvalidOpenInfoSlotCount: 1, DistinctOpenItemCount: 2,")]
    [InlineData("Scene", "SceneCount: 2, UsedSceneCount: 1, SkippableSceneCount: 1, ActionCount: 3, SceneTargetCount: 2, DistinctMapCount: 2, DistinctReferencedTargetCount: 3, MissingSceneTargetReferenceCount: 1,")]
    [InlineData("ServerTransfer", "ServerTransferCount: 3, EnabledServerTransferCount: 2, LimitCount: 3, DuplicateServerIndexCount: 1,")]
    [InlineData("Tactics", "TacticCount: 2, TacticRequirementCount: 3, TacticsPlainCount: 1, EnchantItemCount: 1, EnchantStatCount: 1, EnchantStatValueCount: 2, TranscendInfoGroupCount: 1, TranscendInfoCount: 2, TranscendEvoCount: 1, TranscendEvoUseTypeCount: 1, TranscendEvoMaterialCount: 1, ExpDigimonCount: 1, ExpDigimonValueCount: 2, TranscendSameTypeGroupCount: 1, TranscendCorrectValueCount: 1, DuplicateTacticIdCount: 0, DuplicatePlainIdCount: 0, DistinctTacticDigimonCount: 2, DistinctReferencedDigimonCount: 4,")]
    [InlineData("MasterCard", "AttributeCount: 1, DigimonImagePathCount: 1, ElementalCount: 2, LeaderAbilityCount: 1, LeaderAbilityTermCount: 3, LeaderCount: 1, MasterCardCount: 2, MasterCardGradeCount: 12, MasterFilterCount: 2, PlatePathCount: 1, DuplicateCardIdCount: 0, DuplicateLeaderIdCount: 0, DistinctSealItemCount: 1.")]
    [InlineData("Nature", "NatureCount: 2, NatureElementCount: 22, DuplicateNatureIdCount: 0, CompareTypeCount: 1, BaseTypeCount: 5, PointCount: 25,")]
    [InlineData("New_Element", "AttributeTypeUiCount: 5, NatureTypeUiCount: 11, DuplicateAttributeIdCount: 1, DuplicateNatureIdCount: 0,")]
    [InlineData("Passive_Ability", "PassiveTypeCount: 3, EntryCount: 3, DuplicateTypeCount: 1,")]
    [InlineData("Talk", "DigimonTalkCount: 2, EventTalkCount: 1, MessageTalkCount: 2, TipCount: 1, LoadingTipCount: 2, DuplicateDigimonTalkIdCount: 0, DuplicateEventTalkIdCount: 0, DuplicateMessageTalkIdCount: 1, DuplicateTipIdCount: 0, DuplicateLoadingTipIdCount: 0, LongStringCount: 1,")]
    [InlineData("TimeCharge", "ChargeItemCount: 2, BitCodeCount: 2, CashCodeCount: 2, CashNeedInfoCount: 2, DuplicateChargeItemCodeCount: 0, DuplicateBitCodeCount: 0, DuplicateCashCodeCount: 0, MissingBitCodeReferenceCount: 0, MissingCashCodeReferenceCount: 1, EmptyCashCodeGroupCount: 1,")]
    [InlineData("Tutorial", "TutorialCount: 3, NonEmptyTextCount: 2, DuplicateIndexCount: 0, MissingIndexCount: 1, NonContiguousIndexCount: 1,")]
    [InlineData("UIText", "UITextCount: 3, NonEmptyTextCount: 2, EmptyTextCount: 1, DuplicateHashKeyCount: 1, NegativeHashKeyCount: 1, FormatTextCount: 1,")]
    [InlineData("Weather", "WeatherGroupCount: 2, WeatherCount: 2, WeatherElementCount: 3, DistinctMapCount: 2, DuplicateGroupIndexCount: 0, EmptyGroupCount: 0, EmptyWeatherElementCount: 0, ElementCountMismatchCount: 1, TotalLoopMismatchCount: 1,")]
    [InlineData("WorldMap", "WorldCount: 2, AreaCount: 2, DuplicateWorldIdCount: 0, DuplicateAreaMapIdCount: 0, LongStringCount: 0, InvalidGaussianBlurCount: 1,")]
    public void Validate_shows_the_counts_of_the_package(string profile, string counts)
    {
        using var driver = new FormDriver(FormDriver.Config(FormDriver.FixtureRoot));
        driver.Select(profile);

        var log = driver.Press("validateButton");

        Assert.Equal("Validation complete", driver.Status);
        Assert.Contains($"{profile} validation complete. ", log);
        Assert.Contains(counts, log);
        Assert.Contains("Validation Complete", driver.DialogCaptions);
    }

    [Theory]
    [InlineData("Digimon_List", "DigimonList.xml", "<Model>101</Model>", "", "Digimon row 1 (Species=1, Model=?) is missing required field 'Model'.")]
    [InlineData("Monster", "Monster.xml", "<Level>5</Level>", "<Level>256</Level>", "field 'Level' exceeds byte range: '256'.")]
    [InlineData("Buff", "Buff.xml", "BuffTable>", "Buffs>", "Buff.xml root node must be <BuffTable>.")]
    [InlineData("Achieve", "Achieve.xml", "<s_nQuestID>10<", "<s_nQuestID>40000<", "has out-of-range short value in 's_nQuestID': '40000'.")]
    [InlineData("DigimonEvo", "DigimonEvo.xml", "<OpenLevel>11</OpenLevel>", "", "is missing required field 'OpenLevel'.")]
    [InlineData("Digimon_Book", "BookInfo.xml", "<OptionId>2<", "<OptionId>7<", "BookInfo row 2 has unsupported OptionId '7'.")]
    [InlineData("DMBase", "TamerBaseInfo.xml", "<DMBaseInfo><Id>1002</Id><Level>2</Level>", "<DMBaseInfo><Id>1002</Id><Level>two</Level>", "TamerBaseInfo row 2 has invalid integer value in 'Level': 'two'.")]
    [InlineData("Event", "MonthlyEvent.xml", "</MonthlyEvents>", "<MonthlyEvent/></MonthlyEvents>", "contains multiple <MonthlyEvent> blocks.")]
    [InlineData("ExtraExchange", "ExtraExchange.xml", "<RequiredLevel>41<", "<RequiredLevel>300<", "has out-of-range byte value in 'RequiredLevel': '300'.")]
    [InlineData("InfiniteWar", "DailyReward.xml", "<RewardDay>1<", "<RewardDay>7<", "DailyReward row 2 has invalid RewardDay '7'.")]
    [InlineData("ItemList", "ItemList.xml", "<s_dwItemID>5002<", "<s_dwItemID>5001<", "ItemList.xml contains duplicate ItemId values.")]
    [InlineData("MapList", "MapList.xml", "<s_dwMapID>3<", "<s_dwMapID>1<", "Map row 3 has duplicate MapId '1'.")]
    [InlineData("MapMonsterList", "MapMonsterList.xml", "<s_dwMonsterTableID>1002<", "<s_dwMonsterTableID>0<", "spawn row 2 has invalid monster type in 's_dwMonsterTableID': '0'.")]
    [InlineData("MapNpc", "MapNpc.xml", "<Count>4</Count>", "<Count>5</Count>", "MapNpc.xml declares Count=5, but contains 4 <MapNpc> rows.")]
    [InlineData("MapPortal", "MapPortal.xml", "<s_dwPortalID>3<", "<s_dwPortalID>0<", "MapPortal group 2, portal 1 has invalid portal id '0'.")]
    [InlineData("MapRegion", "MapRegion.xml", "<RegionCount>1<", "<RegionCount>2<", "MapRegion group 2 declares RegionCount=2, but contains 1 <Region> rows.")]
    [InlineData("Npc", "Npc.xml", "<NpcId>90003</NpcId><MapId>3<", "<NpcId>90001</NpcId><MapId>1<", "Npc row 3 duplicates NPC/map key")]
    [InlineData("Quest", "Quest.xml", "<QuestType>1<", "<QuestType>10<", "has out-of-range QuestType '10'.")]
    [InlineData("Skill", "Skill.xml", "<IncreaseApply><s_nID>0</s_nID><s_nA>0</s_nA><s_nB>0</s_nB><s_nC>0</s_nC><s_nInvoke_Rate>0</s_nInvoke_Rate><s_nIncrease_B_Point>0</s_nIncrease_B_Point></IncreaseApply>", "", "must contain exactly 3 IncreaseApply rows.")]
    [InlineData("MapObject", "MapObject.xml", "<ObjectId>11</ObjectId><ObjectCount>1<", "<ObjectId>11</ObjectId><ObjectCount>2<", "declares ObjectCount=2, but contains 1 <MapObject> rows.")]
    [InlineData("Reward", "Reward.xml", "<ExpDate>2021-01-01 00:00:00<", "<ExpDate>2019-01-01 00:00:00<", "Reward row 2 has ExpDate earlier than StartDate.")]
    [InlineData("Ride", "Ride.xml", "<s_dwDigimonID>77<", "<s_dwDigimonID>0<", "has invalid s_dwDigimonID value: '0'.")]
    [InlineData("Scene", "SceneData.xml", "<Target Index=\"5\">0</Target></Targets></Action>", "</Targets></Action>", "must contain exactly 5 <Target> rows, but contains 4.")]
    [InlineData("ServerTransfer", "ServerTransfer.xml", "<Enable>False<", "<Enable>0<", "ServerTransfer row 2 has invalid bool value in 'Enable': '0'.")]
    [InlineData("Tactics", "TranscendCorrect.xml", "SameTypeGroups>", "Groups>", "TranscendCorrect.xml is missing required <SameTypeGroups> node.")]
    [InlineData("MasterCard", "Leaders.xml", "<Ability4>0</Ability4>", "", "Leaders row 1 is missing required field 'Ability4'.")]
    [InlineData("Nature", "Nature.xml", "<Element><Index>10</Index>", "<Element><Index>11</Index>", "Nature row 1 has invalid element indexes.")]
    [InlineData("New_Element", "NatureTypeUI.xml", "<Path>ui\\nature3.tga</Path>", "<Path></Path>", "NatureTypeUI row 4 has empty required value in 'Path'.")]
    [InlineData("Passive_Ability", "PassiveAbility.xml", "<Type>1<", "<Type>0<", "PassiveType row 2 has invalid Type value: '0'.")]
    [InlineData("Talk", "TalkTip.xml", "<TalkTip><Id>1</Id><s_szTip>Press F1 for help.</s_szTip></TalkTip>", "", "TalkTip.xml does not contain any <TalkTip> rows.")]
    [InlineData("TimeCharge", "BitCode.xml", "<dwKeepPrice>2000<", "<dwKeepPrice>-1<", "has invalid unsigned integer value in 'dwKeepPrice': '-1'.")]
    [InlineData("Tutorial", "Tutorial.xml", "<Index>3</Index><s_szText></s_szText>", "<Index>3</Index>", "Tutorial row 3 is missing required field 's_szText'.")]
    [InlineData("UIText", "UIText.xml", "<HashKey>-5<", "<HashKey>abc<", "UIText row 2 has invalid integer value in 'HashKey': 'abc'.")]
    [InlineData("Weather", "Weather.xml", "<s_nRadius>800</s_nRadius>", "", "is missing required field 's_nRadius'.")]
    [InlineData("WorldMap", "AreaMap.xml", "<s_fGaussianBlur><Value>1</Value></s_fGaussianBlur>", "", "AreaMap row 2 is missing required <s_fGaussianBlur> node.")]
    public void Validate_reports_data_that_breaks_a_rule(string profile, string file, string find, string replace, string message)
    {
        var root = FormDriver.CopyFixture(profile);
        var path = Path.Combine(root, profile, file);
        var text = File.ReadAllText(path);
        Assert.Contains(find, text);
        File.WriteAllText(path, text.Replace(find, replace));
        using var driver = new FormDriver(FormDriver.Config(root));
        driver.Select(profile);

        var log = driver.Press("validateButton");

        Assert.Equal("Validation failed", driver.Status);
        Assert.Contains($"{profile} validation failed: ", log);
        Assert.Contains(message, log);
        Assert.Contains("Validation Error", driver.DialogCaptions);
    }
}
