/*
 * Builds the fixed catalog of exporter packages that the form shows as import profiles, one
 * ImportProfileViewModel per package folder, from a single iterator method on the partial Form1
 * class. Each entry pairs a package with its primary XML path under the export root, the tables it
 * feeds or a marker string saying why it feeds none, explanatory notes, two capability flags and a
 * status label. Of the 41 entries, 16 set both flags and read "Ready", 9 clear both, and 16 allow
 * validation only. Nothing is shared between entries; all of the catalog's content sits in the
 * literals passed to each constructor call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace XmlTool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Yields one view model per known exporter package, in a fixed order. Entries are built
        /// lazily, so every enumeration creates new instances. Each call passes, in order: the
        /// package name, a one-line summary, the primary XML path relative to the export root, the
        /// target tables, the detail notes, the supportsValidation and supportsImport flags, and a
        /// status label. The notes are the only record of why a package maps or is excluded, so keep
        /// them in step with the flags and targets.
        /// </summary>
        private static IEnumerable<ImportProfileViewModel> CreateKnownPlannedProfiles()
        {
            // First entry. Because the method is an iterator, this constructor runs only when a
            // consumer first advances the enumerator, and an enumeration that stops early never
            // builds the later entries. The target list mixes a real table name with a marker
            // string whose parenthetical names the secondary file. Only the marker's wording sets
            // it apart from an Asset or Config table name, so keep that wording when adding
            // similar entries.
            yield return new ImportProfileViewModel(
                "Achieve",
                "Imports the core achievement asset rows from Achieve.xml. AchieveHeader.xml stays client-side for UI grouping.",
                "Achieve\\Achieve.xml",
                new[] { "Asset.Achievement", "No mapping required - client side only (AchieveHeader.xml)" },
                new[]
                {
                    "Achieve.xml contains core asset fields that match Asset.Achievement: QuestId, Type, and BuffId.",
                    "AchieveHeader.xml is client-side only and appears to be category/header display data.",
                    "This profile does not map to Character DB.",
                    "Name, comment, icon, point, title, and group display fields do not fit the current server asset schema and are ignored during SQL import.",
                    "Import uses only the safe core fields already expected by the server."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // Both flags are false here, and the path is a bare folder name with no file. A
            // folder-only path appears only in entries where both flags are false. There is a
            // single target string, the plain marker with no parenthetical, because no file in
            // this folder is given a SQL destination.
            yield return new ImportProfileViewModel(
                "AddExp",
                "AddExp is available in XML for client support, but no SQL mapping is required in the current server schema.",
                "AddExp",
                new[] { "No mapping required - client side only" },
                new[]
                {
                    "AddExp contains client-facing title/comment/icon data tied to skill presentation.",
                    "No matching Asset or Character table was found in the current server schema.",
                    "This profile stays visible so the package is documented, but SQL import is intentionally disabled."
                },
                supportsValidation: false,
                supportsImport: false,
                status: "Client side only");

            // Same layout as the entry above: a folder-only path, both flags false and one marker
            // target. The notes name the three files the folder holds. This is the only place
            // those file names appear in the catalog, so a renamed file in the export means
            // editing this text by hand.
            yield return new ImportProfileViewModel(
                "BattleTable",
                "BattleTable is available in XML for client battle UI/content support, but no SQL mapping is required in the current server schema.",
                "BattleTable",
                new[] { "No mapping required - client side only" },
                new[]
                {
                    "BattleInfo.xml, BattleReward.xml, and BattleEnterable.xml are client-facing battle table data.",
                    "No matching Asset or Character table was found in the current server schema.",
                    "This profile stays visible so the package is documented, but SQL import is intentionally disabled."
                },
                supportsValidation: false,
                supportsImport: false,
                status: "Client side only");

            // Unlike the folder-only client entries, this one names a real target table and a
            // concrete file, yet it keeps both flags false under "Server update required". The two
            // blocker notes hold the counts behind that: 1,396 multi-item package products that a
            // one-item-per-row table cannot hold, and 1,879 names longer than the 30-character
            // limit. If import is enabled, these notes must change too, or they will contradict
            // the flags.
            yield return new ImportProfileViewModel(
                "CashShop",
                "CashShop maps partly to Asset.CashShop, but the current server schema is too flat for the full client package.",
                "CashShop\\CashShopTables.xml",
                new[] { "Asset.CashShop", "No mapping required - client side only (CashShopWebData.xml)" },
                new[]
                {
                    "CashShopTables.xml contains purchasable product rows that feed the current server cash shop list.",
                    "CashShopWebData.xml is client-side only banner/link data.",
                    "This profile does not map to Character DB.",
                    "Current blocker: Asset.CashShop is a flat one-item-per-row table, but the client XML contains 1,396 multi-item package products.",
                    "Current blocker: 1,879 product names exceed the current EF configuration max length of 30 characters.",
                    "Import stays disabled until we decide whether to extend the server cash shop schema/logic or intentionally import only a reduced subset."
                },
                supportsValidation: false,
                supportsImport: false,
                status: "Server update required");

            // Client-only entry with a folder path. The notes describe TamerCreate.xml and
            // DigimonCreate.xml separately because they play different roles: tamer presets and
            // costume lists versus digimon visibility flags. The target list still holds a single
            // marker that covers both files.
            yield return new ImportProfileViewModel(
                "CharCreateTable",
                "CharCreateTable is available in XML for client character-creation selection data, but no SQL mapping is required in the current server schema.",
                "CharCreateTable",
                new[] { "No mapping required - client side only" },
                new[]
                {
                    "TamerCreate.xml contains selectable tamer presets, costume item lists, and season flags for the client creation screen.",
                    "DigimonCreate.xml contains selectable starter/creation digimon visibility and enable flags for the client creation screen.",
                    "No matching Asset or Character table was found in the current server schema.",
                    "This profile stays visible so the package is documented, but SQL import is intentionally disabled."
                },
                supportsValidation: false,
                supportsImport: false,
                status: "Client side only");

            // Folder-only client entry that covers two filter lists: CuidId.xml for names and
            // CuidChat.xml for chat. Because supportsValidation is false, this entry offers no
            // validation of either list. The status and the single marker agree with that.
            yield return new ImportProfileViewModel(
                "Cuid",
                "Cuid is available in XML for client blocked-ID and blocked-chat filtering, but no SQL mapping is required in the current server schema.",
                "Cuid",
                new[] { "No mapping required - client side only" },
                new[]
                {
                    "CuidId.xml contains blocked or restricted ID/name patterns used by the client name validation flow.",
                    "CuidChat.xml contains blocked chat/bad-word patterns used by the client chat filtering flow.",
                    "No matching Asset or Character table was found in the current server schema.",
                    "This profile stays visible so the package is documented, but SQL import is intentionally disabled."
                },
                supportsValidation: false,
                supportsImport: false,
                status: "Client side only");

            // Folder-only client entry whose notes describe one file, DataExchange.xml, so it has
            // just three note lines. The package name and the relative path are both written with
            // the underscore. Renaming one without the other would leave them out of step.
            yield return new ImportProfileViewModel(
                "Data_Exchange",
                "Data_Exchange is available in XML for client item-exchange presentation/support data, but no SQL mapping is required in the current server schema.",
                "Data_Exchange",
                new[] { "No mapping required - client side only" },
                new[]
                {
                    "DataExchange.xml contains grouped exchange item data used by the client content flow.",
                    "No matching Asset or Character table was found in the current server schema.",
                    "This profile stays visible so the package is documented, but SQL import is intentionally disabled."
                },
                supportsValidation: false,
                supportsImport: false,
                status: "Client side only");

            // Imports into several tables. Per the notes, the three evolution tables are replaced
            // together inside one transaction, and identity values are regenerated in XML order.
            // Line and stage rows refer to their parents through those regenerated ids, so
            // reordering rows in the XML changes the ids, not just the row order. BattleEvo.xml
            // appears only as a client-only marker.
            yield return new ImportProfileViewModel(
                "DigimonEvo",
                "Imports the server-used evolution asset rows from DigimonEvo.xml into Asset.Evolution, Asset.EvolutionLine, and Asset.EvolutionStage.",
                "DigimonEvo\\DigimonEvo.xml",
                new[] { "Asset.Evolution", "Asset.EvolutionLine", "Asset.EvolutionStage", "No mapping required - client side only (BattleEvo.xml)" },
                new[]
                {
                    "DigimonEvo.xml lines up with the current server evolution asset area rather than Character DB.",
                    "DigimonEvo.xml maps to Asset.Evolution, Asset.EvolutionLine, and Asset.EvolutionStage.",
                    "BattleEvo.xml appears to be client-side battle evolution support data because no matching current server table was found.",
                    "Ignored on SQL import: BattleEvo.xml and DigimonEvo client visual/layout fields such as icon positions, colors, names, and effects.",
                    "This profile replaces the three evolution asset tables inside one transaction.",
                    "Identity values are rebuilt in XML order so line and stage relationships stay consistent after replace."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // The primary path is BookInfo.xml, but the notes show DeckOption.xml also feeding two
            // tables, so the single path field does not name every imported file. The notes tie
            // the synthetic OptionId 0 'None' row to a server foreign key; that row is expected in
            // the imported table even though it is synthetic rather than taken from the XML. Each
            // of the two markers names one client-only file.
            yield return new ImportProfileViewModel(
                "Digimon_Book",
                "Imports Digimon encyclopedia deck book and deck buff data from BookInfo.xml and DeckOption.xml.",
                "Digimon_Book\\BookInfo.xml",
                new[] {
                    "Asset.DeckBookInfo",
                    "Asset.DeckBuff",
                    "Asset.DeckBuffOption",
                    "No mapping required - client side only (EncyclopediaException.xml)",
                    "No mapping required - client side only (DeckComposition.xml)"
                },
                new[]
                {
                    "BookInfo.xml imports to Asset.DeckBookInfo with a synthetic OptionId 0 'None' row required by the server FK.",
                    "DeckOption.xml imports to Asset.DeckBuff and Asset.DeckBuffOption after normalizing the client triplet layout into server option rows.",
                    "EncyclopediaException.xml and DeckComposition.xml stay client-side only in the current server schema.",
                    "This profile replaces Asset.DeckBookInfo, Asset.DeckBuff, and Asset.DeckBuffOption inside one transaction."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // Client-only folder entry. Its notes add a fourth reason, the absence of any server
            // model or repository, alongside the usual missing-table line. Both flags stay false.
            // The description of the file as a small list of parcel-allowed ids is the only shape
            // information recorded for it.
            yield return new ImportProfileViewModel(
                "DigimonParcel",
                "DigimonParcel is available in XML for client parcel/mail digimon support, but no SQL mapping is required in the current server schema.",
                "DigimonParcel",
                new[] { "No mapping required - client side only" },
                new[]
                {
                    "DigimonParcel.xml currently contains a small list of parcel-allowed digimon IDs.",
                    "No matching Asset or Character table was found in the current server schema.",
                    "No active server DTO/model/repository mapping was found for a DigimonParcel package.",
                    "This profile stays visible so the package is documented, but SQL import is intentionally disabled."
                },
                supportsValidation: false,
                supportsImport: false,
                status: "Client side only");

            // Last folder-only entry with both flags false. The notes describe an
            // item-id-to-effect-file-path lookup that belongs to the client visual system. As in
            // the other entries of this shape, the single target is the bare marker with no
            // parenthetical file name.
            yield return new ImportProfileViewModel(
                "EffectList",
                "EffectList is available in XML for client item-effect path lookup, but no SQL mapping is required in the current server schema.",
                "EffectList",
                new[] { "No mapping required - client side only" },
                new[]
                {
                    "EffectList.xml contains item id to effect-file path mappings used by the client visual/effect system.",
                    "No matching Asset or Character table was found in the current server schema.",
                    "This profile stays visible so the package is documented, but SQL import is intentionally disabled."
                },
                supportsValidation: false,
                supportsImport: false,
                status: "Client side only");

            // Maps three files to four tables, with EvolutionBaseApply.xml as the primary path.
            // Unlike the replace-style entries, the notes describe refreshing only the tamer and
            // digimon status types that appear in the XML, so server-only tamer models survive an
            // import. The notes also say Asset.DigimonBaseInfo belongs to the Digimon_List
            // package, which is why that table is not among the targets above.
            yield return new ImportProfileViewModel(
                "DMBase",
                "Imports server-side DMBase status assets from EvolutionBaseApply.xml, TamerBaseInfo.xml, and DigimonBaseInfo.xml.",
                "DMBase\\EvolutionBaseApply.xml",
                new[]
                {
                    "Asset.StatusApply",
                    "Asset.CharacterBaseStatus",
                    "Asset.CharacterLevelStatus",
                    "Asset.DigimonLevelStatus"
                },
                new[]
                {
                    "EvolutionBaseApply.xml maps cleanly to Asset.StatusApply using EvolutionType -> StageValue and EvolutionApplyValue -> ApplyValue.",
                    "TamerBaseInfo.xml refreshes matching tamer model rows in Asset.CharacterBaseStatus and Asset.CharacterLevelStatus.",
                    "DigimonBaseInfo.xml refreshes matching level rows in Asset.DigimonLevelStatus; Asset.DigimonBaseInfo remains owned by Digimon_List.",
                    "This profile refreshes only matching tamer/digimon status types from XML so custom server-only tamer models are preserved."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // The primary path is MonthlyEvent.xml, while the notes also route Event.xml into
            // Asset.TimeEvent. Per the notes, only reward groups 0 through 3 (four groups) reach
            // SQL, and any later group in Event.xml is skipped. Four marker strings list the
            // client-only files one by one, each with its own parenthetical, so the target list is
            // longer than the set of real tables.
            yield return new ImportProfileViewModel(
                "Event",
                "Imports server-used Event package rewards into Asset.MonthlyEvent and Asset.TimeEvent.",
                "Event\\MonthlyEvent.xml",
                new[]
                {
                    "Asset.MonthlyEvent",
                    "Asset.TimeEvent",
                    "No mapping required - client side only (AttendenceTime.xml)",
                    "No mapping required - client side only (MensalEvent.xml)",
                    "No mapping required - client side only (TimeEvent.xml)",
                    "No mapping required - client side only (Event100Days.xml)"
                },
                new[]
                {
                    "MonthlyEvent.xml maps cleanly to Asset.MonthlyEvent as a day-by-day reward list.",
                    "Event.xml maps to Asset.TimeEvent for the current server's four login-time reward groups.",
                    "Extra Event.xml reward groups are ignored until the server reward flow is extended beyond rewards 0 to 3.",
                    "Client-side/hot-time only for now: AttendenceTime.xml, MensalEvent.xml, TimeEvent.xml, and Event100Days.xml."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // Both flags are false even though three real tables are listed. The counts in the
            // notes explain why: 42 machine rows spread over 21 NPC ids means two rows per NPC on
            // average, while the server loads one row per NpcId. Import can only be enabled after
            // deciding how those extra rows map, and at that point the notes and flags would
            // change together.
            yield return new ImportProfileViewModel(
                "Gotcha",
                "Gotcha is server-relevant, but the current server schema does not safely represent the full client package yet.",
                "Gotcha\\Gotcha.xml",
                new[]
                {
                    "Asset.Gotcha",
                    "Asset.GotchaItems",
                    "Asset.GotchaRareItems",
                    "No mapping required - client side only (GotchaMysteryItems.xml)",
                    "No mapping required - client side only (GotchaMysteryCoins.xml)"
                },
                new[]
                {
                    "The current server already has Gotcha, GotchaItems, and GotchaRareItems tables plus runtime packet usage.",
                    "Client Gotcha.xml currently contains 42 machine rows but only 21 unique NPC ids, meaning multiple machine entries exist for the same NPC.",
                    "Current server runtime loads gotcha by NpcId with FirstOrDefault, so it effectively supports one active machine row per NPC.",
                    "GotchaItems.xml contains 31 item groups, and the exported XML does not expose a safe direct linkage from those groups back to the duplicated machine rows.",
                    "Import stays disabled until we decide how to model multi-row-per-NPC machines or extend the server/runtime to support the richer client package safely."
                },
                supportsValidation: false,
                supportsImport: false,
                status: "Server update required");

            // Imports one file out of a larger folder. Per the notes, rows are grouped by
            // RewardDay, with parent rows going to the plural-named table and child rows to the
            // singular-named one. The two table names differ only by a trailing s, so take care
            // when editing the target list. NeedItemCode is dropped on import, and four
            // client-only files each get their own marker.
            yield return new ImportProfileViewModel(
                "InfiniteWar",
                "Imports the safe DailyReward.xml slice from InfiniteWar into the current arena daily reward asset tables. Other InfiniteWar XML files stay client-side only for now.",
                "InfiniteWar\\DailyReward.xml",
                new[]
                {
                    "Asset.ArenaDailyItemRewards",
                    "Asset.ArenaDailyItemReward",
                    "No mapping required - client side only (StageInfo.xml)",
                    "No mapping required - client side only (SummonMonster.xml)",
                    "No mapping required - client side only (RankReward.xml)",
                    "No mapping required - client side only (AwardNpc.xml)"
                },
                new[]
                {
                    "DailyReward.xml lines up with the current server arena daily reward asset area used when inserting arena points and granting weekday rewards.",
                    "The importer groups DailyReward rows by RewardDay and writes parent rows to Asset.ArenaDailyItemRewards and child rows to Asset.ArenaDailyItemReward.",
                    "NeedItemCode exists in client XML, but the current server runtime does not store or use it, so it is ignored on SQL import.",
                    "StageInfo.xml, SummonMonster.xml, RankReward.xml, and AwardNpc.xml stay client-side only for now because the current server schema/runtime does not consume those slices directly.",
                    "This profile imports only the safe arena daily reward slice until we design the rest of InfiniteWar properly."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // Four files feed six tables, but the path points only at ItemList.xml. The notes say
            // ItemMaking.xml success rates are converted from basis points to percentages, so a
            // client value of 2500 corresponds to 25 percent on the server side. The long list of
            // client-only files sits in the notes, while the targets fold all of them into one
            // marker.
            yield return new ImportProfileViewModel(
                "ItemList",
                "Imports the core server item asset slices from ItemList.xml, ItemMaking.xml, ItemAcessorys.xml, and ItemXai.xml.",
                "ItemList\\ItemList.xml",
                new[]
                {
                    "Asset.ItemInfo",
                    "Asset.ItemCraft",
                    "Asset.ItemCraftMaterial",
                    "Asset.AccessoryRoll",
                    "Asset.AccessoryRollStatus",
                    "Asset.Xai",
                    "No mapping required - client side only (other ItemList XML files)"
                },
                new[]
                {
                    "ItemList.xml feeds Asset.ItemInfo for the core item rows used across gameplay systems.",
                    "ItemMaking.xml feeds Asset.ItemCraft and Asset.ItemCraftMaterial after success rates are normalized from client basis points to server percentages.",
                    "ItemAcessorys.xml feeds Asset.AccessoryRoll and Asset.AccessoryRollStatus.",
                    "ItemXai.xml feeds Asset.Xai.",
                    "Client-only for now: ItemCoolTime.xml, ItemDisplay.xml, ItemExchange.xml, ItemLook.xml, ItemRank.xml, ItemRankEffectList.xml, ItemTap.xml, ItemTypeName.xml, ElementItem.xml, ElementItem1.xml, AcessorysEnchant.xml, ItemMakingGroupList.xml, and ServerItemList.xml.",
                    "This profile imports only the safe server-used slices that already match the current asset schema."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // Single-table entry. The notes record which XML field supplies the map name. They
            // also say Type is written as 0 because the file has no matching field, so every
            // imported map gets the same Type whatever its source row holds. The imported-field
            // list in the notes is the only record of which MapList.xml columns reach Asset.Map.
            yield return new ImportProfileViewModel(
                "MapList",
                "Imports the server-used map rows from MapList.xml into Asset.Map.",
                "MapList\\MapList.xml",
                new[]
                {
                    "Asset.Map"
                },
                new[]
                {
                    "MapList.xml maps cleanly to the current Asset.Map table for server-used map identity and region fields.",
                    "s_szMapDiscript is used as the server map name because it contains the English display text in this client package.",
                    "Imported fields: MapId, Name, RegionIndex, ResurrectionMapID, XgConsumeType, and BattleTagUse.",
                    "Type is defaulted to 0 because MapList.xml does not contain a matching server map-type field.",
                    "Client-side only in XML: map path, background sound, dimensions, fatigue settings, camera settings, and Korean/secondary description text."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // The only entry whose targets are Config tables rather than Asset tables. Per the
            // notes, s_nCount is expanded into one row per spawned monster, so a spawn entry with
            // a count of 5 becomes five Config.Mob rows and five Config.MobLocation rows. Reward
            // rows are cloned from the existing template for each monster type before the old rows
            // are replaced. Types with no template get empty drop rows and zero exp.
            yield return new ImportProfileViewModel(
                "MapMonsterList",
                "Imports regular monster spawn placement into Config.Mob and rebuilds reward rows from existing monster-type templates.",
                "MapMonsterList\\MapMonsterList.xml",
                new[]
                {
                    "Config.Mob",
                    "Config.MobLocation",
                    "Config.MobDropReward",
                    "Config.MobExpReward",
                    "Config.ItemDropReward",
                    "Config.BitsDropReward"
                },
                new[]
                {
                    "MapMonsterList.xml maps spawn placement fields: MapId, MonsterTableId, CenterX, CenterY, Radius, Count, RespawnTime, MoveType, Killgen fields, and instant-respawn flag.",
                    "Config.Mob also stores copied monster stats, which can be sourced from Asset.MonsterBaseInfo after Monster.xml import.",
                    "s_nCount is expanded into individual Config.Mob and Config.MobLocation rows because the current server schema has no spawn-group count column.",
                    "Drop, bits, and exp rewards are cloned from the existing reward template for each monster type before the old rows are replaced.",
                    "Monster types without an existing Config.Mob template get empty drop shells and zero exp rows."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // Merge-only import: existing Asset.Npc rows are kept and only absent NpcId/MapId
            // pairs are added, because shop and portal child tables reference those ids. The notes
            // give 4294967295, the largest 32-bit unsigned value, as the no-map sentinel that is
            // skipped. X, Y and Rotation stay in the XML because the table has no matching
            // columns. The Npc entry further down targets the same Asset.Npc table.
            yield return new ImportProfileViewModel(
                "MapNpc",
                "Merges missing NPC/map placement rows from MapNpc.xml into Asset.Npc without deleting existing shop or portal mappings.",
                "MapNpc\\MapNpc.xml",
                new[]
                {
                    "Asset.Npc"
                },
                new[]
                {
                    "MapNpc.xml maps cleanly to the current Asset.Npc table for NpcId and MapId only.",
                    "Import mode is non-destructive merge insert, not replace, because Asset.Npc IDs are referenced by shop and portal child tables.",
                    "Existing Asset.Npc rows are preserved; only missing NpcId/MapId pairs are inserted.",
                    "The unsigned sentinel map value 4294967295 is treated as invalid/no-map and ignored.",
                    "Client placement fields X, Y, and Rotation stay XML-only because the current SQL table has no matching columns."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // Sync import keyed on portal id: ids found in the XML are updated or inserted, and
            // DB-only portals are left alone. IsLocal is computed, not read. For example, a portal
            // on map 3 whose destination is map 3 is local, while one leading to map 4 is not.
            // Rows whose destination map is 0 are skipped. The notes name seven XML fields as the
            // mapped columns.
            yield return new ImportProfileViewModel(
                "MapPortal",
                "Syncs server-used map portal destination rows from MapPortal.xml into Asset.Portal while preserving DB-only portals.",
                "MapPortal\\MapPortal.xml",
                new[]
                {
                    "Asset.Portal"
                },
                new[]
                {
                    "MapPortal.xml maps to Asset.Portal using s_dwPortalID, s_dwDestMapID, s_nDestTargetX, s_nDestTargetY, s_nPortalKindIndex, s_dwUniqObjectID, and s_dwPortalType.",
                    "IsLocal is derived from source map id matching destination map id.",
                    "Import mode is non-destructive sync because the current DB has portal rows that are not present in this XML package.",
                    "Existing XML portal ids are updated, missing XML portal ids are inserted, and DB-only portal rows are preserved.",
                    "Rows with destination map 0 are ignored because they are not usable server warp targets.",
                    "Source coordinates, radii, destination radius, view target, and client-only portal presentation fields stay XML-only because Asset.Portal has no matching columns."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // This entry has supportsValidation true and supportsImport false under a "Client side
            // only" status. The notes tie that combination to validation and preview only, with no SQL
            // target. The same pattern repeats in the entries that follow.
            yield return new ImportProfileViewModel(
                "MapObject",
                "MapObject is available in XML for client map-object open-condition data, but no SQL mapping exists in the current server schema.",
                "MapObject\\MapObject.xml",
                new[]
                {
                    "No mapping required - client side only"
                },
                new[]
                {
                    "MapObject.xml contains map groups, object buckets, ordered object rows, and open-condition factors.",
                    "The current server source/database has no Asset.MapObject or Config.MapObject table.",
                    "Validation and preview are enabled so the package is documented and checked.",
                    "Import stays disabled to avoid inventing fake fields or unsafe schema guesses.",
                    "If the server later implements map-object logic, this XML can be mapped to the new table design."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Validation-only entry covering eight exported tables from one binary, with
            // MasterCards.xml as the primary path. The notes say validation counts fixed nested
            // rows: six grade rows per card and three terms per leader ability. By that rule, a
            // package with 100 cards holds 600 grade rows. Import stays off, and the single marker
            // stands in for a table name.
            yield return new ImportProfileViewModel(
                "MasterCard",
                "MasterCard is available in XML for the Seal Master/card collection client UI, but no SQL mapping is required in the current server schema.",
                "MasterCard\\MasterCards.xml",
                new[]
                {
                    "No mapping required - client side only"
                },
                new[]
                {
                    "MasterCard.bin exports MasterCards, Leaders, LeaderAbilities, MasterFilters, DigimonImgPaths, Attributes, Elementals, and PlatePaths.",
                    "The current server source/database has no matching MasterCard or SealMaster asset tables/models/repositories.",
                    "This profile validates the full package shape and counts nested fixed rows such as 6 grade rows per card and 3 terms per leader ability.",
                    "Import stays disabled to avoid inventing fake SQL fields or pushing client-only UI collection data into unrelated DeckBook tables.",
                    "If the server later implements Seal Master gameplay, these XML files can be mapped to the new schema."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Validation-only entry whose marker wording differs from the others by adding that
            // the server hardcodes this logic. The matrix sizes in the notes give fixed totals.
            // Nature.xml has 11 rows of 11 values, which is 121 cells, and BaseElement.xml has two
            // 5-by-5 matrices, which is 50 point values. Those totals are the shape to compare
            // against when the files change.
            yield return new ImportProfileViewModel(
                "Nature",
                "Nature is available in XML for client/reference attribute and element advantage matrices, but no SQL mapping is required in the current server schema.",
                "Nature\\Nature.xml",
                new[]
                {
                    "No mapping required - client side / server hardcoded"
                },
                new[]
                {
                    "Nature.xml contains 11 nature rows with 11 matrix values per row.",
                    "BaseElement.xml contains two compare matrices, each with 5 base types and 5 point values per base type.",
                    "The current server source uses DigimonAttributeEnum, DigimonElementEnum, and hardcoded HasAttributeAdvantage/HasElementAdvantage helpers.",
                    "No matching Asset or Config table exists for these matrices in the current schema.",
                    "Validation and preview are enabled for documentation; import stays disabled until/unless the server is redesigned to load this data dynamically."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Validation-only entry for UI placement data. Its row counts, 5 attribute rows and 11
            // element rows, equal the 5 base types and 11 nature rows in the Nature entry. Nothing
            // in the code ties these counts together, so changing one set does not update the
            // other. The notes also say where gameplay attribute and element ids are stored
            // instead.
            yield return new ImportProfileViewModel(
                "New_Element",
                "New_Element is available in XML for client status-window attribute/element icon placement, but no SQL mapping is required.",
                "New_Element\\AttributeTypeUI.xml",
                new[]
                {
                    "No mapping required - client side only"
                },
                new[]
                {
                    "AttributeTypeUI.xml contains 5 attribute icon/bar placement rows.",
                    "NatureTypeUI.xml contains 11 element icon/gauge placement rows.",
                    "These files contain UI image paths and X/Y coordinates, not server gameplay values.",
                    "The current server stores gameplay attribute/element ids on Asset.DigimonBaseInfo and Asset.MonsterBaseInfo and uses enums/helpers for advantage logic.",
                    "Validation and preview are enabled for documentation; import stays disabled because this data belongs to the client UI."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Second entry that targets Asset.Npc, after MapNpc. Here the identity ids in
            // Asset.Npc are kept, and only the child item and portal rows are rebuilt, and only
            // for NPCs present in Npc.xml. Trade items attach through the existing identity row
            // for each NpcId/MapId pair. Two client-only files are listed as markers, and display
            // fields such as names and talk text stay in the XML.
            yield return new ImportProfileViewModel(
                "Npc",
                "Imports server-used NPC placement, shop item, and portal requirement rows from Npc.xml while leaving client display text/model data in XML.",
                "Npc\\Npc.xml",
                new[]
                {
                    "Asset.Npc",
                    "Asset.NpcItem",
                    "Asset.NpcPortal",
                    "Asset.NpcPortalsAmount",
                    "Asset.NpcPortals",
                    "No mapping required - client side only (ModelInfo.xml)",
                    "No mapping required - client side only (NpcEvent.xml)"
                },
                new[]
                {
                    "Npc.xml maps NpcId and MapId to Asset.Npc.",
                    "TradeItems map to Asset.NpcItem through the existing Asset.Npc identity row for each NpcId/MapId pair.",
                    "Portal/PortalEntry/Requirement data maps to Asset.NpcPortal, Asset.NpcPortalsAmount, and Asset.NpcPortals.",
                    "Import preserves Asset.Npc identity ids and only rebuilds child item/portal rows for NPCs present in Npc.xml.",
                    "Ignored on SQL import: NPC name, pen name, talk text, model id, move/type/display flags, ModelInfo.xml, and NpcEvent.xml because the current server schema has no matching destination."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // Validation-only entry for a package the notes describe as one PassiveType row with
            // an empty Entries list. On the current data, validation therefore sees a single row
            // and zero entries. The notes name buff, item and skill data as the places where
            // passive effects are represented instead.
            yield return new ImportProfileViewModel(
                "Passive_Ability",
                "Passive_Ability is available in XML as an empty passive ability package, but no SQL mapping is required in the current server schema.",
                "Passive_Ability\\PassiveAbility.xml",
                new[]
                {
                    "No mapping required - client side only"
                },
                new[]
                {
                    "PassiveAbility.xml currently contains one PassiveType row with an empty Entries list.",
                    "No matching PassiveAbility table or server model was found in the current source/schema.",
                    "Passive ability gameplay effects appear to be represented through existing Buff, ItemInfo, and SkillInfo data instead.",
                    "Validation and preview are enabled for documentation; import stays disabled to avoid fake SQL fields."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Seven target tables, each fed by one nested collection in Quest.xml as the second
            // note lays out; Requites alone feeds two of them. Player progress in
            // Character.InProgressQuest is outside this entry. Reward type 3 rows are written to
            // SQL even though the notes say the server grants only types 0, 1 and 2. Type 3 rows
            // in SQL therefore mirror the XML rather than rewards that are actually granted.
            yield return new ImportProfileViewModel(
                "Quest",
                "Imports the static quest asset graph from Quest.xml into the current Asset quest tables.",
                "Quest\\Quest.xml",
                new[]
                {
                    "Asset.Quest",
                    "Asset.QuestCondition",
                    "Asset.QuestGoal",
                    "Asset.QuestReward",
                    "Asset.QuestRewardObject",
                    "Asset.QuestSupply",
                    "Asset.QuestEvent"
                },
                new[]
                {
                    "Quest.xml is struct-truth output from Quest.bin and contains nested ApplyRequites, PreRequires, CompRequires, Requites, and Events.",
                    "ApplyRequites feed Asset.QuestSupply, PreRequires feed Asset.QuestCondition, CompRequires feed Asset.QuestGoal, Requites feed Asset.QuestReward and Asset.QuestRewardObject, and Events feed Asset.QuestEvent.",
                    "Only static Asset quest data is imported. Character.InProgressQuest is player runtime progress and is never touched by this importer.",
                    "Client-only text/layout fields such as title/body/helper/process/completion text, model ids, tool positions, active flags, and start-target UI data stay in XML.",
                    "Reward type 3 rows are preserved in SQL for XML fidelity, but the current server reward switch only actively grants types 0 money, 1 experience, and 2 item."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // The only entry with status "No import required", and the only marker that starts
            // with "No import required" instead of "No mapping required". Validation stays on and,
            // per the notes, reports zero active rows because of the historical date range. The
            // notes list each candidate table and why it does not fit. That reasoning is what to
            // revisit if active schedule rows ever appear.
            yield return new ImportProfileViewModel(
                "Reward",
                "Reward.xml is historical scheduled/gift reward data. The current package has no active rows, so no SQL import is required.",
                "Reward\\Reward.xml",
                new[]
                {
                    "No import required - historical/expired scheduled rewards"
                },
                new[]
                {
                    "Reward.xml contains ServerGroup rows, each with reward id, comment, start date, expiry date, item code, and item count.",
                    "The current XML date range is historical, so validation reports zero active reward rows on a current server.",
                    "The XML shape does not match Asset.TimeEvent because TimeEvent is login-time reward index data and has no server index, date window, or comment fields.",
                    "Event.TimeReward and Event.AttendanceReward are per-character runtime progress tables, not static reward schedule tables.",
                    "Quest, container, scan, arena, and drop reward tables have different ownership/foreign-key shapes and are not safe targets.",
                    "Validation and preview stay enabled for documentation. If a future Reward.xml contains active schedule rows, it will need a dedicated scheduled reward table and server runtime."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "No import required");

            // Validation-only, but its status is "Server update required" rather than client-only.
            // The notes describe server packets that use this data while hardcoding ride speed as
            // double movement speed. Its marker also starts with "Server update required", unlike
            // the "No mapping required" markers elsewhere, to show that the missing piece is a
            // server-side table.
            yield return new ImportProfileViewModel(
                "Ride",
                "Ride is available in XML for rideable digimon rules, but the current server has no static SQL target for those rules.",
                "Ride\\Ride.xml",
                new[]
                {
                    "Server update required - no current Ride asset/config table"
                },
                new[]
                {
                    "Ride.xml contains rideable digimon ids, ride type, movement speed, run animation rate, optional change-ride ids, and unlock item requirements.",
                    "The current server has ride unlock, ride start, and ride stop packets, so this data is server-relevant.",
                    "Current server behavior does not load Ride.xml: ride speed is hardcoded to double movement speed and ride unlock consumes the selected item without checking the XML's allowed item list.",
                    "No matching Asset.Ride or Config.Ride table exists in the current database schema.",
                    "Validation and preview are enabled for documentation; import stays disabled until dedicated server tables/loaders and packet validation are designed."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Server update required");

            // Two files feed four tables, and AreaCheck.xml appears as a client-only marker. The
            // notes give the exact field-to-column mapping for SkillCodeApply, including Chance =
            // s_nInvoke_Rate / 100, so an invoke rate of 2500 becomes a chance of 25. Out-of-range
            // padding values become chance 0 rather than an always-on effect. s_nMemorySkill is
            // left out because of the tinyint column type.
            yield return new ImportProfileViewModel(
                "Skill",
                "Imports the server-used skill, skill apply, and tamer skill asset rows from the Skill package.",
                "Skill\\Skill.xml",
                new[] { "Asset.SkillInfo", "Asset.SkillCode", "Asset.SkillCodeApply", "Asset.TamerSkill", "No mapping required - client side only (AreaCheck.xml)" },
                new[]
                {
                    "Skill.xml feeds Asset.SkillInfo, Asset.SkillCode, and Asset.SkillCodeApply.",
                    "TamerSkill.xml feeds Asset.TamerSkill.",
                    "AreaCheck.xml is client-side only for now because the current server has no matching area-check asset table.",
                    "SkillCodeApply is mapped using the live server shape: Type = s_nID, Attribute = s_nA, Value = s_nB, Chance = s_nInvoke_Rate / 100, AdditionalValue = s_nC, IncreaseValue = s_nIncrease_B_Point.",
                    "Invalid invoke-rate padding values are clamped to chance 0 instead of becoming always-active effects.",
                    "s_nMemorySkill is preserved in XML but not imported because the current Asset.SkillInfo.MemoryChips column is tinyint and the server does not consume it."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // Validation-only cutscene package exported as two files, with SceneData.xml as the
            // primary path. Each dialogue action can reference up to 5 targets. Per the notes,
            // those references are resolved through the target UID rows in SceneTargets.xml.
            yield return new ImportProfileViewModel(
                "Scene",
                "Scene is available in XML for client cutscene/dialogue presentation, but no SQL mapping is required in the current server schema.",
                "Scene\\SceneData.xml",
                new[]
                {
                    "No mapping required - client side only"
                },
                new[]
                {
                    "Scene.bin exports SceneData.xml and SceneTargets.xml from the C++ struct layout.",
                    "SceneData.xml contains scene ids, enabled/skip flags, map/region ids, music, dialogue actions, animation ids, effect paths, sound paths, and up to 5 target references per action.",
                    "SceneTargets.xml contains the target UID, model id, camera distance/height, and display name lookup used by those scene actions.",
                    "No matching Scene/Cutscene asset, config, or character table was found in the current server source/schema.",
                    "Validation and preview are enabled for documentation; import stays disabled to avoid inventing fake SQL fields for client presentation data."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Validation-only entry whose marker reads "empty/client side only", because the notes
            // record an empty table with zero transfer rows, so validation currently has nothing
            // to count. The notes also separate this package from Account.Server, the login
            // server-list table. Keep the two apart when a transfer table is designed.
            yield return new ImportProfileViewModel(
                "ServerTransfer",
                "ServerTransfer is available in XML for client/server transfer rule data, but the current dump is empty and no SQL mapping is required.",
                "ServerTransfer\\ServerTransfer.xml",
                new[]
                {
                    "No mapping required - empty/client side only"
                },
                new[]
                {
                    "ServerTransfer.bin exports ServerIndex, Enable, ServerName, and transfer Limit rows when entries exist.",
                    "The current original bin dumped to an empty <ServerTransferTable /> with zero transfer server rows.",
                    "This package is not the same as Account.Server, which is the current login server-list table used by the account server.",
                    "No matching transfer-rule table or server runtime usage was found in the current source/schema.",
                    "Validation and preview are enabled for documentation; import stays disabled because there is no data and no safe SQL target."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Validation-only with status "Server update required". Its target list has two
            // markers: one for the missing server tables and one for the display text in
            // TacticsPlain.xml. Per the notes, validation cross-checks digimon and item ids
            // against Asset.DigimonBaseInfo and Asset.ItemInfo, so the result depends on what
            // those tables hold at the time.
            yield return new ImportProfileViewModel(
                "Tactics",
                "Tactics is available in XML for digimon mercenary/tactics, enchant, and transcendence reference data, but the current server has no static SQL target for the package.",
                "Tactics\\TDBTactic.xml",
                new[]
                {
                    "Server update required - tactics/enchant/transcend asset tables",
                    "No mapping required - client display text (TacticsPlain.xml)"
                },
                new[]
                {
                    "TDBTactic.xml contains digimon tactics ids and grade-specific required item/level warning rows.",
                    "TacticsPlain.xml contains digimon display names and descriptions for the client tactics UI.",
                    "EnchantItemInfo.xml and EnchantStatInfo.xml contain client/reference enchant cost and stat matrices.",
                    "TranscendInfo.xml, TranscendEvo.xml, TranscendCorrect.xml, and ExpDigimon.xml contain transcendence rule/material/reference values.",
                    "The current server stores owned digimon and TranscendenceExperience as runtime Digimon rows and has packet logic with hardcoded thresholds, exp values, and correction formulas.",
                    "Validation checks referenced digimon/item ids against Asset.DigimonBaseInfo and Asset.ItemInfo so a later server-table import can be designed from clean data.",
                    "Validation and preview are enabled for documentation; import stays disabled until dedicated server tables/loaders are designed."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Server update required");

            // Validation-only client text package exported as five files, with TalkDigimon.xml as
            // the primary path. The notes separate the server's TalkToNpc quest-goal type from
            // this package. The shared name could suggest a link, and the notes say there is none.
            yield return new ImportProfileViewModel(
                "Talk",
                "Talk is available in XML for client dialogue/message/tip presentation, but the current server/database has no SQL target for this package.",
                "Talk\\TalkDigimon.xml",
                new[]
                {
                    "No mapping required - client side only"
                },
                new[]
                {
                    "Talk.bin exports TalkDigimon.xml, TalkEvent.xml, TalkMessage.xml, TalkTip.xml, and TalkLoadingTip.xml.",
                    "The package contains client-side digimon dialogue, event talk text, message boxes, normal tips, and loading tips.",
                    "No matching Talk table or column was found in the live TELRETOR database metadata.",
                    "The C# server source only references TalkToNpc as a quest-goal progress type; it does not load or query Talk.bin data.",
                    "Validation and preview are enabled for documentation; import stays disabled because this is client UI/string data."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Validation-only string table keyed by a hash that the client computes from the UI
            // tag. Whitespace inside Text elements is kept, so leading or trailing spaces are part
            // of each string's value. Trimming them would change the displayed text.
            yield return new ImportProfileViewModel(
                "UIText",
                "UIText is available in XML for client UI strings keyed by the client hash function, but the current server/database has no SQL target for this package.",
                "UIText\\UIText.xml",
                new[]
                {
                    "No mapping required - client side only"
                },
                new[]
                {
                    "UIText.bin exports one UIText.xml table with HashKey and Text fields.",
                    "The client builds HashKey from the original UI string tag and looks text up locally through CsUITextMng.",
                    "The XML preserves whitespace on Text elements because UI strings can include formatting and placeholders.",
                    "No matching UIText table or column was found in the live TELRETOR database metadata.",
                    "The C# server source does not load this text package.",
                    "Validation and preview are enabled for documentation; import stays disabled because this is client UI string data."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Validation-only tutorial text stored as fixed 256-character rows. Index is derived
            // from row order, so inserting a row shifts every later Index by one: a row at index
            // 10 moves to 11 when a row is added before it. This matters because the notes say
            // Index is used when rebuilding the BIN.
            yield return new ImportProfileViewModel(
                "Tutorial",
                "Tutorial is available in XML for client tutorial text, but the current server/database has no SQL target for this package.",
                "Tutorial\\Tutorial.xml",
                new[]
                {
                    "No mapping required - client side only"
                },
                new[]
                {
                    "Tutorial.bin exports a single Tutorial.xml table with fixed 256-character Unicode text rows.",
                    "The XML Index is derived from row order and is used when rebuilding the BIN.",
                    "No matching Tutorial table or column was found in the live TELRETOR database metadata.",
                    "The C# server has client-option/tutorial flags and tutorial quest type behavior, but those are runtime state and quest metadata, not this text package.",
                    "Validation and preview are enabled for documentation; import stays disabled because this is client tutorial UI/text data."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Validation-only recharge config exported as three linked files, where ChargeItem.xml
            // refers to rules held in BitCode.xml and CashCode.xml. The notes describe the server
            // side as a stub result packet that loads none of these rows. That is why no table
            // appears in the targets.
            yield return new ImportProfileViewModel(
                "TimeCharge",
                "TimeCharge is available in XML for client equipment-recharge item links, timing/cost rules, and cash requirements, but the current server/database has no SQL target for this package.",
                "TimeCharge\\ChargeItem.xml",
                new[]
                {
                    "No mapping required - client side only"
                },
                new[]
                {
                    "TimeCharge.bin exports ChargeItem.xml, BitCode.xml, and CashCode.xml.",
                    "ChargeItem.xml links item codes to bit-code and cash-code recharge rules.",
                    "BitCode.xml contains keep time, charge time, and bit price values.",
                    "CashCode.xml contains grouped item-count requirements by time index.",
                    "No matching TimeCharge table or column was found in the live TELRETOR database metadata.",
                    "The C# server source only sends a stub TimeRecharge result packet and does not load these config rows.",
                    "Validation and preview are enabled for documentation; import stays disabled because this is client equipment-recharge config."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Validation-only map weather package with three nesting levels: group, weather and
            // element. The weather loop length and the element times are both in minutes, so
            // comparing them needs no unit conversion. Fatigue values sit on the element rows, not
            // on the weather rows.
            yield return new ImportProfileViewModel(
                "Weather",
                "Weather is available in XML for client map weather zones and loops, but the current server/database has no SQL target for this package.",
                "Weather\\Weather.xml",
                new[]
                {
                    "No mapping required - client side only"
                },
                new[]
                {
                    "Weather.bin exports one Weather.xml table with WeatherGroup, Weather, and Element rows.",
                    "Weather rows contain map id, center point, radius, total loop minutes, and nested element rows.",
                    "Element rows contain weather type, level, time minutes, and fatigue values.",
                    "No matching Weather table or column was found in the live TELRETOR database metadata.",
                    "The C# server source does not load this package.",
                    "Validation and preview are enabled for documentation; import stays disabled because this is client map weather presentation/config data."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Validation-only UI layout package exported as WorldMap.xml and AreaMap.xml. The
            // notes set it apart from Asset.Map, which the MapList entry imports. Both packages
            // concern maps, but only MapList has a server target.
            yield return new ImportProfileViewModel(
                "WorldMap",
                "WorldMap is available in XML for client world/area map UI layout and display text, but the current server/database has no SQL target for this package.",
                "WorldMap\\WorldMap.xml",
                new[]
                {
                    "No mapping required - client side only"
                },
                new[]
                {
                    "WorldMap.bin exports WorldMap.xml and AreaMap.xml.",
                    "WorldMap.xml contains world ids, names, descriptions, world types, and UI coordinates.",
                    "AreaMap.xml contains area map ids, names, descriptions, type/detail flags, UI coordinates, and gaussian blur values.",
                    "Asset.Map is the server runtime map table, but it does not match this client UI layout package.",
                    "No matching WorldMap/AreaMap table or column was found in the live TELRETOR database metadata.",
                    "Validation and preview are enabled for documentation; import stays disabled because this is client world-map UI data."
                },
                supportsValidation: true,
                supportsImport: false,
                status: "Client side only");

            // Appears after the client-only block, which shows the catalog is not grouped by
            // status. Import replaces regions only for maps present in the XML and keeps existing
            // Asset.MapRegionList identity values, so a map absent from the file keeps its current
            // rows. Per the notes, region names are cut down to their readable ASCII prefix
            // because the XML carries trailing corrupted text.
            yield return new ImportProfileViewModel(
                "MapRegion",
                "Imports server-used map waypoint/region rows from MapRegion.xml into Asset.MapRegionList and Asset.MapRegion while preserving unrelated maps.",
                "MapRegion\\MapRegion.xml",
                new[]
                {
                    "Asset.MapRegionList",
                    "Asset.MapRegion",
                    "No mapping required - client side only (MapBuffRegion.xml)",
                    "No mapping required - client side only (MapLimitEvo.xml)"
                },
                new[]
                {
                    "MapRegion.xml feeds server waypoint/respawn region lookup used by MapRegionListAssetsByMapIdQuery.",
                    "Import mode is targeted merge-replace: only maps present in MapRegion.xml are updated.",
                    "Existing Asset.MapRegionList identity values are preserved when a map already exists.",
                    "Region names are cleaned from the readable ASCII prefix because the client XML contains trailing corrupted DB-helper text.",
                    "Ignored on SQL import: radius, Korean/secondary text, BG sound, fatigue fields, MapBuffRegion.xml, and MapLimitEvo.xml."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // Last entry and the end of the iterator: after it is yielded, the next MoveNext
            // completes the enumeration. It replaces five tables in one transaction, following the
            // XML nesting from NpcId to ExtraExchangesId group to ExtraExchange row, with
            // MaterialData and SubMaterialData below each row. Bookkeeping fields such as
            // ItemCount and MaterialCount are left out of SQL, per the notes.
            yield return new ImportProfileViewModel(
                "ExtraExchange",
                "Imports the spirit-craft / extra-evolution asset graph from ExtraExchange.xml into the current server extra evolution tables.",
                "ExtraExchange\\ExtraExchange.xml",
                new[]
                {
                    "Asset.ExtraEvolutionNpc",
                    "Asset.ExtraEvolutionInformation",
                    "Asset.ExtraEvolution",
                    "Asset.ExtraEvolutionMaterial",
                    "Asset.ExtraEvolutionRequired"
                },
                new[]
                {
                    "ExtraExchange.xml lines up with the current server ExtraEvolution asset graph used by SpiritCraftPacketProcessor.",
                    "NpcId feeds Asset.ExtraEvolutionNpc and each ExtraExchangesId group feeds Asset.ExtraEvolutionInformation.IndexId.",
                    "Each ExtraExchange row feeds Asset.ExtraEvolution, MaterialData feeds Asset.ExtraEvolutionMaterial, and SubMaterialData feeds Asset.ExtraEvolutionRequired.",
                    "Ignored on SQL import: client-only unknown/count bookkeeping fields such as Unknow, Unknow1, ItemCount, and MaterialCount.",
                    "This profile replaces the five extra evolution asset tables inside one transaction."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");
        }
    }
}
