/*
 * Runs the import and check actions for whichever import profile is selected in the form's combo
 * box. The import handler guards on selection and config, then picks one branch by exact profile
 * name. Each branch resolves its XML paths and asks for Yes/No confirmation. It then calls one
 * static importer method and reports the returned summary's counts to the status label, the log
 * and a message box. Validate and Preview share one routine. That routine gets a summary object
 * from a name switch and prints every property through reflection, so new summary fields appear
 * without code changes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using XmlTool.Importers;

namespace XmlTool;

public partial class Form1
{
	/// <summary>
	/// Dispatches on the selected profile's name, running at most one branch. Every branch follows
	/// the same sequence: resolve paths, confirm, set status and log the start, call the importer
	/// synchronously, then report success or the exception message. The importer call runs on the
	/// UI thread, so the form handles no input until it returns or throws. To add a profile, copy a
	/// branch and add the matching arm to CheckProfile as well.
	/// </summary>
	private void importButton_Click(object sender, EventArgs e)
	{
		// A type pattern fails both when nothing is selected and when the item is not an
		// ImportProfileViewModel. Either case leaves the handler with no dialog or log entry.
		if (profileComboBox.SelectedItem is not ImportProfileViewModel profile)
		{
			// The silent return keeps a click with an empty combo box from changing the status
			// label or the log.
			return;
		}

		// The config is checked before SupportsImport, so a missing config.txt is reported first
		// for any selected profile. Every branch below uses _config.ConnectionString and relies on
		// this guard having passed.
		if (_config is null)
		{
			// The message includes the expected location from DatabaseHelper.GetConfigPath, so the
			// user can see where the file is looked for.
			MessageBox.Show($"config.txt is missing or invalid.\n\nExpected path:\n{DatabaseHelper.GetConfigPath()}", "Config Missing", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return;
		}

		// Profiles can appear in the list without an importer. This flag blocks them with an
		// information dialog rather than an error, and nothing is logged.
		if (!profile.SupportsImport)
		{
			MessageBox.Show($"Profile '{profile.Name}' is not mapped to SQL yet.\n\nIt can stay in the list for planning, but import is disabled until we build that importer.", "Import Not Available", MessageBoxButtons.OK, MessageBoxIcon.Information);
			return;
		}

		// Profile names are compared with ==, which is an exact, case-sensitive ordinal match. For
		// example, a profile named "digimon_list" would match none of the branches and would reach
		// the end of the handler.
		if (profile.Name == "Digimon_List")
		{
			// Path resolution runs before the confirmation and outside the try block. An exception
			// thrown while resolving is therefore not reported through this branch's Import Error
			// dialog or the log line in the catch.
			var xmlPath = ResolveProfileXmlPath(profile);
			// The warning dialog is the only safeguard before the importer runs. Its text tells
			// the user which tables are replaced and which files stay out of the import.
			var result = MessageBox.Show(
				"This will delete all rows in Asset.DigimonBaseInfo and recreate them from DigimonList.xml inside one transaction.\n\nSaved Digimon/evolution references to types missing from DigimonList.xml will be removed first.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			// Any result other than Yes counts as a cancel, so the importer is never reached
			// unless the user explicitly agrees.
			if (result != DialogResult.Yes)
			{
				// Logging the cancel keeps a record of the decision, because the status label is
				// left unchanged on this path.
				AppendLog("Digimon_List replace import canceled by user.");
				return;
			}

			try
			{
				// The status is set before the blocking call. It changes to complete or failed
				// only after the importer returns or throws.
				statusValueLabel.Text = "Import running";
				AppendLog("Starting Digimon_List replace import.");
				// The returned summary carries the row counts printed below. This branch reads
				// five of them: deleted, inserted, and three counts of invalid saved references.
				var summary = DigimonBaseInfoImporter.ImportReplace(_config.ConnectionString, xmlPath);
				// This line is reached only when ImportReplace returns without throwing, so
				// "Import complete" is never shown for a failed run.
				statusValueLabel.Text = "Import complete";
				// The log and the dialog report the same counts. The log packs them into one line
				// so each run stays a single entry in the log view.
				AppendLog($"Digimon_List import complete. Deleted {summary.DeletedCount}, inserted {summary.InsertedCount}. Removed invalid saved digimon: {summary.DeletedInvalidDigimonCount}, evolutions: {summary.DeletedInvalidEvolutionCount}, encyclopedia evolutions: {summary.DeletedInvalidEncyclopediaEvolutionCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted rows: {summary.DeletedCount}\nInserted rows: {summary.InsertedCount}\nTarget: Asset.DigimonBaseInfo\n\nRemoved invalid saved Digimon: {summary.DeletedInvalidDigimonCount}\nRemoved invalid saved evolutions: {summary.DeletedInvalidEvolutionCount}\nRemoved invalid encyclopedia evolutions: {summary.DeletedInvalidEncyclopediaEvolutionCount}", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				// The catch covers the importer call and the reporting lines after it. Only
				// ex.Message reaches the user and the log, so inner exception messages and stack
				// traces are not shown.
				statusValueLabel.Text = "Import failed";
				AppendLog($"Digimon_List import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Each branch ends with its own return, so control never moves on to the name checks
			// that follow once a matching branch has run.
			return;
		}

		// The Monster package takes a second file, which comes from ResolveMonsterSkillXmlPath
		// rather than from the profile. CheckProfile passes the same second path when validating.
		if (profile.Name == "Monster")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var skillXmlPath = ResolveMonsterSkillXmlPath();
			var result = MessageBox.Show(
				"This will delete all rows in Asset.MonsterBaseInfo, Asset.MonsterSkill, and Asset.MonsterSkillInfo and recreate them from Monster.xml and MonsterSkill.xml inside one transaction.\n\nMonsterHit.xml and MonsterSkillTerms.xml will stay client-only.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("Monster package replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting Monster package replace import.");
				// The argument order matters: the profile's XML comes first, then the skill XML.
				var summary = MonsterPackageImporter.ImportReplace(_config.ConnectionString, xmlPath, skillXmlPath);
				statusValueLabel.Text = "Import complete";
				// Six counts are reported, a deleted and an inserted count for each of the three
				// tables the dialog names.
				AppendLog($"Monster import complete. Deleted base {summary.DeletedMonsterBaseInfoCount}, skill {summary.DeletedMonsterSkillCount}, skill info {summary.DeletedMonsterSkillInfoCount}. Inserted base {summary.InsertedMonsterBaseInfoCount}, skill {summary.InsertedMonsterSkillCount}, skill info {summary.InsertedMonsterSkillInfoCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted base rows: {summary.DeletedMonsterBaseInfoCount}\nDeleted skill rows: {summary.DeletedMonsterSkillCount}\nDeleted skill info rows: {summary.DeletedMonsterSkillInfoCount}\nInserted base rows: {summary.InsertedMonsterBaseInfoCount}\nInserted skill rows: {summary.InsertedMonsterSkillCount}\nInserted skill info rows: {summary.InsertedMonsterSkillInfoCount}", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"Monster import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// Buff uses only the profile's own path. Its report has the same two-count shape as
		// Digimon_List and MapList.
		if (profile.Name == "Buff")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var result = MessageBox.Show(
				"This will delete all rows in Asset.Buff and recreate them from Buff.xml inside one transaction.\n\nComment, icon, delete flag, and effect file stay client-side only and will not be imported.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("Buff replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting Buff replace import.");
				var summary = BuffAssetImporter.ImportReplace(_config.ConnectionString, xmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"Buff import complete. Deleted {summary.DeletedCount}, inserted {summary.InsertedCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted rows: {summary.DeletedCount}\nInserted rows: {summary.InsertedCount}\nTarget: Asset.Buff", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"Buff import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// The header file path is still passed to the importer even though the dialog says header
		// rows are not imported. The summary's HeaderRecordCount is what the report lists as
		// ignored client-only rows.
		if (profile.Name == "Achieve")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var headerXmlPath = ResolveAchieveHeaderXmlPath();
			var result = MessageBox.Show(
				"This will delete all rows in Asset.Achievement and recreate them from Achieve.xml inside one transaction.\n\nAchieveHeader.xml and client display fields will stay client-side only and will not be imported.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("Achieve replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting Achieve replace import.");
				// The order is profile XML, then header XML, the same order CheckProfile uses for
				// ValidateXml.
				var summary = AchievementAssetImporter.ImportReplace(_config.ConnectionString, xmlPath, headerXmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"Achieve import complete. Deleted {summary.DeletedCount}, inserted {summary.InsertedCount}. Header rows left client-side: {summary.HeaderRecordCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted rows: {summary.DeletedCount}\nInserted rows: {summary.InsertedCount}\nClient-only header rows ignored: {summary.HeaderRecordCount}\nTarget: Asset.Achievement", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"Achieve import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// BattleEvo.xml is resolved and passed alongside DigimonEvo.xml. Its row count comes back
		// as BattleEvolutionRecordCount and is reported as client-side rows, next to the delete
		// and insert counts for three tables.
		if (profile.Name == "DigimonEvo")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var battleEvoXmlPath = ResolveBattleEvoXmlPath();
			var result = MessageBox.Show(
				"This will delete all rows in Asset.Evolution, Asset.EvolutionLine, and Asset.EvolutionStage and recreate them from DigimonEvo.xml inside one transaction.\n\nBattleEvo.xml and DigimonEvo client visual/layout fields will stay client-side only and will not be imported.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("DigimonEvo replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting DigimonEvo replace import.");
				var summary = DigimonEvolutionAssetImporter.ImportReplace(_config.ConnectionString, xmlPath, battleEvoXmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"DigimonEvo import complete. Deleted evolution {summary.DeletedEvolutionCount}, line {summary.DeletedEvolutionLineCount}, stage {summary.DeletedEvolutionStageCount}. Inserted evolution {summary.InsertedEvolutionCount}, line {summary.InsertedEvolutionLineCount}, stage {summary.InsertedEvolutionStageCount}. BattleEvo rows left client-side: {summary.BattleEvolutionRecordCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted evolution rows: {summary.DeletedEvolutionCount}\nDeleted evolution line rows: {summary.DeletedEvolutionLineCount}\nDeleted evolution stage rows: {summary.DeletedEvolutionStageCount}\nInserted evolution rows: {summary.InsertedEvolutionCount}\nInserted evolution line rows: {summary.InsertedEvolutionLineCount}\nInserted evolution stage rows: {summary.InsertedEvolutionStageCount}\nClient-only BattleEvo rows ignored: {summary.BattleEvolutionRecordCount}\nTargets: Asset.Evolution, Asset.EvolutionLine, Asset.EvolutionStage", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"DigimonEvo import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// Four paths are resolved here, and all four go to the importer even though the dialog
		// says two of those files stay client-side. The counts for those two files are reported as
		// ignored rows.
		if (profile.Name == "Digimon_Book")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var deckOptionXmlPath = ResolveDigimonBookDeckOptionXmlPath();
			var encyclopediaExceptionXmlPath = ResolveDigimonBookEncyclopediaExceptionXmlPath();
			var deckCompositionXmlPath = ResolveDigimonBookDeckCompositionXmlPath();
			var result = MessageBox.Show(
				"This will delete all rows in Asset.DeckBookInfo, Asset.DeckBuff, and Asset.DeckBuffOption and recreate them from BookInfo.xml and DeckOption.xml inside one transaction.\n\nThe importer will add a synthetic 'None' DeckBookInfo row because the current client XML starts at OptionId 1. EncyclopediaException.xml and DeckComposition.xml will stay client-side only.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("Digimon_Book replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting Digimon_Book replace import.");
				// CheckProfile resolves the same four paths in the same order for ValidateXml. A
				// change to the parameter list must be made in both places.
				var summary = DigimonBookAssetImporter.ImportReplace(_config.ConnectionString, xmlPath, deckOptionXmlPath, encyclopediaExceptionXmlPath, deckCompositionXmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"Digimon_Book import complete. Deleted DeckBookInfo {summary.DeletedDeckBookInfoCount}, DeckBuff {summary.DeletedDeckBuffCount}, DeckBuffOption {summary.DeletedDeckBuffOptionCount}. Inserted DeckBookInfo {summary.InsertedDeckBookInfoCount}, DeckBuff {summary.InsertedDeckBuffCount}, DeckBuffOption {summary.InsertedDeckBuffOptionCount}. Client-only EncyclopediaException rows: {summary.EncyclopediaExceptionRecordCount}, DeckComposition rows: {summary.DeckCompositionRecordCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted DeckBookInfo rows: {summary.DeletedDeckBookInfoCount}\nDeleted DeckBuff rows: {summary.DeletedDeckBuffCount}\nDeleted DeckBuffOption rows: {summary.DeletedDeckBuffOptionCount}\nInserted DeckBookInfo rows: {summary.InsertedDeckBookInfoCount}\nInserted DeckBuff rows: {summary.InsertedDeckBuffCount}\nInserted DeckBuffOption rows: {summary.InsertedDeckBuffOptionCount}\nClient-only EncyclopediaException rows ignored: {summary.EncyclopediaExceptionRecordCount}\nClient-only DeckComposition rows ignored: {summary.DeckCompositionRecordCount}\nTargets: Asset.DeckBookInfo, Asset.DeckBuff, Asset.DeckBuffOption", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"Digimon_Book import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// Only the profile path is passed here. The summary still reports four delete/insert
		// pairs, one for each of the four target tables listed in the completion dialog.
		if (profile.Name == "DMBase")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var result = MessageBox.Show(
				"This will replace Asset.StatusApply from DMBase\\EvolutionBaseApply.xml and refresh matching status rows from TamerBaseInfo.xml and DigimonBaseInfo.xml inside one transaction.\n\nOther DMBase XML files will stay client-side/config-only and will not be imported.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("DMBase replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting DMBase replace import for server-side status assets.");
				var summary = DMBaseStatusApplyImporter.ImportReplace(_config.ConnectionString, xmlPath);
				statusValueLabel.Text = "Import complete";
				// DeletedCount and InsertedCount are the StatusApply figures. The other three
				// pairs are named after the tamer base, tamer level and Digimon level status rows.
				AppendLog($"DMBase import complete. StatusApply deleted {summary.DeletedCount}, inserted {summary.InsertedCount}. Tamer base deleted {summary.DeletedTamerBaseStatusCount}, inserted {summary.InsertedTamerBaseStatusCount}. Tamer level deleted {summary.DeletedTamerLevelStatusCount}, inserted {summary.InsertedTamerLevelStatusCount}. Digimon level deleted {summary.DeletedDigimonLevelStatusCount}, inserted {summary.InsertedDigimonLevelStatusCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted StatusApply rows: {summary.DeletedCount}\nInserted StatusApply rows: {summary.InsertedCount}\nDeleted tamer base rows: {summary.DeletedTamerBaseStatusCount}\nInserted tamer base rows: {summary.InsertedTamerBaseStatusCount}\nDeleted tamer level rows: {summary.DeletedTamerLevelStatusCount}\nInserted tamer level rows: {summary.InsertedTamerLevelStatusCount}\nDeleted digimon level rows: {summary.DeletedDigimonLevelStatusCount}\nInserted digimon level rows: {summary.InsertedDigimonLevelStatusCount}\nTargets: Asset.StatusApply, Asset.CharacterBaseStatus, Asset.CharacterLevelStatus, Asset.DigimonLevelStatus\nImported XML: EvolutionBaseApply.xml, TamerBaseInfo.xml, DigimonBaseInfo.xml", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"DMBase import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// Event reports IgnoredTimeRewardGroupCount only in the dialog. The log line carries just
		// the four delete and insert counts.
		if (profile.Name == "Event")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var result = MessageBox.Show(
				"This will delete all rows in Asset.MonthlyEvent and Asset.TimeEvent, then recreate them from Event\\MonthlyEvent.xml and Event\\Event.xml inside one transaction.\n\nEvent.xml has more reward groups than the current server consumes, so only rewards 0 to 3 are imported into Asset.TimeEvent. The remaining Event XML files stay client-side/hot-time only.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("Event replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting Event replace import for Asset.MonthlyEvent and Asset.TimeEvent.");
				var summary = EventAssetImporter.ImportReplace(_config.ConnectionString, xmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"Event import complete. Deleted monthly {summary.DeletedMonthlyCount}, time reward {summary.DeletedTimeRewardCount}. Inserted monthly {summary.InsertedMonthlyCount}, time reward {summary.InsertedTimeRewardCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted MonthlyEvent rows: {summary.DeletedMonthlyCount}\nDeleted TimeEvent rows: {summary.DeletedTimeRewardCount}\nInserted MonthlyEvent rows: {summary.InsertedMonthlyCount}\nInserted TimeEvent rows: {summary.InsertedTimeRewardCount}\nIgnored extra Event.xml reward groups until server supports them: {summary.IgnoredTimeRewardGroupCount}\nTargets: Asset.MonthlyEvent, Asset.TimeEvent\nImported XML: MonthlyEvent.xml, Event.xml", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"Event import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// ExtraExchange replaces five tables from one XML file. The summary therefore carries ten
		// counts, a deleted and an inserted count for each table.
		if (profile.Name == "ExtraExchange")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var result = MessageBox.Show(
				"This will delete all rows in Asset.ExtraEvolutionNpc, Asset.ExtraEvolutionInformation, Asset.ExtraEvolution, Asset.ExtraEvolutionMaterial, and Asset.ExtraEvolutionRequired and recreate them from ExtraExchange.xml inside one transaction.\n\nClient-only unknown/count bookkeeping fields from ExtraExchange.xml will not be imported.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("ExtraExchange replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting ExtraExchange replace import.");
				var summary = ExtraEvolutionAssetImporter.ImportReplace(_config.ConnectionString, xmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"ExtraExchange import complete. Deleted npc {summary.DeletedNpcCount}, info {summary.DeletedInformationCount}, evolution {summary.DeletedEvolutionCount}, material {summary.DeletedMaterialCount}, required {summary.DeletedRequiredCount}. Inserted npc {summary.InsertedNpcCount}, info {summary.InsertedInformationCount}, evolution {summary.InsertedEvolutionCount}, material {summary.InsertedMaterialCount}, required {summary.InsertedRequiredCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted NPC rows: {summary.DeletedNpcCount}\nDeleted info rows: {summary.DeletedInformationCount}\nDeleted evolution rows: {summary.DeletedEvolutionCount}\nDeleted material rows: {summary.DeletedMaterialCount}\nDeleted required rows: {summary.DeletedRequiredCount}\nInserted NPC rows: {summary.InsertedNpcCount}\nInserted info rows: {summary.InsertedInformationCount}\nInserted evolution rows: {summary.InsertedEvolutionCount}\nInserted material rows: {summary.InsertedMaterialCount}\nInserted required rows: {summary.InsertedRequiredCount}\nTargets: Asset.ExtraEvolutionNpc, Asset.ExtraEvolutionInformation, Asset.ExtraEvolution, Asset.ExtraEvolutionMaterial, Asset.ExtraEvolutionRequired", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"ExtraExchange import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// Import passes only the DailyReward path. CheckProfile instead also resolves four more
		// InfiniteWar files for validation, so the two actions read different sets of files.
		if (profile.Name == "InfiniteWar")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var result = MessageBox.Show(
				"This will delete all rows in Asset.ArenaDailyItemReward and Asset.ArenaDailyItemRewards and recreate them from InfiniteWar\\DailyReward.xml inside one transaction.\n\nStageInfo.xml, SummonMonster.xml, RankReward.xml, and AwardNpc.xml will stay client-side only and will not be imported.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("InfiniteWar replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting InfiniteWar replace import for arena daily rewards.");
				var summary = InfiniteWarArenaDailyImporter.ImportReplace(_config.ConnectionString, xmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"InfiniteWar import complete. Deleted groups {summary.DeletedDailyRewardGroupCount}, reward rows {summary.DeletedDailyRewardItemCount}. Inserted groups {summary.InsertedDailyRewardGroupCount}, reward rows {summary.InsertedDailyRewardItemCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted daily reward groups: {summary.DeletedDailyRewardGroupCount}\nDeleted daily reward rows: {summary.DeletedDailyRewardItemCount}\nInserted daily reward groups: {summary.InsertedDailyRewardGroupCount}\nInserted daily reward rows: {summary.InsertedDailyRewardItemCount}\nTargets: Asset.ArenaDailyItemRewards, Asset.ArenaDailyItemReward\nImported XML: DailyReward.xml", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"InfiniteWar import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// ItemList needs three extra paths beyond the profile's own. Each comes from its own
		// resolver, and CheckProfile repeats the same three calls in the same order.
		if (profile.Name == "ItemList")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var makingXmlPath = ResolveItemMakingXmlPath();
			var accessoryXmlPath = ResolveItemAccessoryXmlPath();
			var xaiXmlPath = ResolveItemXaiXmlPath();
			var result = MessageBox.Show(
				"This will delete and recreate the core server item asset tables from ItemList.xml, ItemMaking.xml, ItemAcessorys.xml, and ItemXai.xml inside one transaction.\n\nClient-only item support XML files such as ItemCoolTime.xml, ItemDisplay.xml, ItemExchange.xml, ItemLook.xml, ItemRank.xml, ItemRankEffectList.xml, ItemTap.xml, ItemTypeName.xml, ElementItem.xml, ElementItem1.xml, AcessorysEnchant.xml, ItemMakingGroupList.xml, and ServerItemList.xml will not be imported.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("ItemList replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting ItemList replace import.");
				// The argument order is item list, making, accessory, then the file the resolver
				// calls Xai. Swapping two paths would feed one file to the wrong reader without a
				// compile error.
				var summary = ItemListAssetImporter.ImportReplace(_config.ConnectionString, xmlPath, makingXmlPath, accessoryXmlPath, xaiXmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"ItemList import complete. Deleted ItemInfo {summary.DeletedItemInfoCount}, ItemCraft {summary.DeletedItemCraftCount}, ItemCraftMaterial {summary.DeletedItemCraftMaterialCount}, AccessoryRoll {summary.DeletedAccessoryRollCount}, AccessoryRollStatus {summary.DeletedAccessoryRollStatusCount}, Xai {summary.DeletedXaiCount}. Inserted ItemInfo {summary.InsertedItemInfoCount}, ItemCraft {summary.InsertedItemCraftCount}, ItemCraftMaterial {summary.InsertedItemCraftMaterialCount}, AccessoryRoll {summary.InsertedAccessoryRollCount}, AccessoryRollStatus {summary.InsertedAccessoryRollStatusCount}, Xai {summary.InsertedXaiCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted ItemInfo rows: {summary.DeletedItemInfoCount}\nDeleted ItemCraft rows: {summary.DeletedItemCraftCount}\nDeleted ItemCraftMaterial rows: {summary.DeletedItemCraftMaterialCount}\nDeleted AccessoryRoll rows: {summary.DeletedAccessoryRollCount}\nDeleted AccessoryRollStatus rows: {summary.DeletedAccessoryRollStatusCount}\nDeleted Xai rows: {summary.DeletedXaiCount}\nInserted ItemInfo rows: {summary.InsertedItemInfoCount}\nInserted ItemCraft rows: {summary.InsertedItemCraftCount}\nInserted ItemCraftMaterial rows: {summary.InsertedItemCraftMaterialCount}\nInserted AccessoryRoll rows: {summary.InsertedAccessoryRollCount}\nInserted AccessoryRollStatus rows: {summary.InsertedAccessoryRollStatusCount}\nInserted Xai rows: {summary.InsertedXaiCount}\nTargets: Asset.ItemInfo, Asset.ItemCraft, Asset.ItemCraftMaterial, Asset.AccessoryRoll, Asset.AccessoryRollStatus, Asset.Xai", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"ItemList import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// MapList follows the single-file Buff pattern. Its log line also names Asset.Map, the
		// target table.
		if (profile.Name == "MapList")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var result = MessageBox.Show(
				"This will delete all rows in Asset.Map and recreate them from MapList.xml inside one transaction.\n\nMap path, background sound, dimensions, fatigue settings, and camera settings will stay client-side only and will not be imported.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("MapList replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting MapList replace import.");
				var summary = MapAssetImporter.ImportReplace(_config.ConnectionString, xmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"MapList import complete. Deleted {summary.DeletedCount}, inserted {summary.InsertedCount} into Asset.Map.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted rows: {summary.DeletedCount}\nInserted rows: {summary.InsertedCount}\nTarget: Asset.Map", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"MapList import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// The confirmation text describes a rebuild of Config tables rather than Asset tables. It
		// also says mob stats and rewards are derived from existing data, so the Monster import's
		// Asset.MonsterBaseInfo contents feed this one.
		if (profile.Name == "MapMonsterList")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var result = MessageBox.Show(
				"This will rebuild regular monster spawn configuration from MapMonsterList.xml inside one transaction.\n\nTables rebuilt:\n- Config.Mob\n- Config.MobLocation\n- Config.MobDropReward\n- Config.MobExpReward\n- Config.ItemDropReward\n- Config.BitsDropReward\n\nMob stats are copied from Asset.MonsterBaseInfo. Drop, bits, and exp rewards are cloned from the existing reward template for each monster type. Monster types without an existing template get empty drop shells and zero exp rows.\n\nDo you want to continue?",
				"Confirm Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("MapMonsterList replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting MapMonsterList replace import.");
				var summary = MapMonsterListConfigImporter.ImportReplace(_config.ConnectionString, xmlPath);
				statusValueLabel.Text = "Import complete";
				// The log line records inserted counts only. The deleted counts and
				// MissingRewardTemplateTypeCount appear only in the dialog below.
				AppendLog($"MapMonsterList import complete. Inserted mobs {summary.InsertedConfigMobCount}, locations {summary.InsertedMobLocationCount}, drop rewards {summary.InsertedMobDropRewardCount}, exp rewards {summary.InsertedMobExpRewardCount}, item drops {summary.InsertedItemDropRewardCount}, bits drops {summary.InsertedBitsDropRewardCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted Config.Mob rows: {summary.DeletedConfigMobCount}\nDeleted MobLocation rows: {summary.DeletedMobLocationCount}\nDeleted MobDropReward rows: {summary.DeletedMobDropRewardCount}\nDeleted MobExpReward rows: {summary.DeletedMobExpRewardCount}\nDeleted ItemDropReward rows: {summary.DeletedItemDropRewardCount}\nDeleted BitsDropReward rows: {summary.DeletedBitsDropRewardCount}\n\nInserted Config.Mob rows: {summary.InsertedConfigMobCount}\nInserted MobLocation rows: {summary.InsertedMobLocationCount}\nInserted MobDropReward rows: {summary.InsertedMobDropRewardCount}\nInserted MobExpReward rows: {summary.InsertedMobExpRewardCount}\nInserted ItemDropReward rows: {summary.InsertedItemDropRewardCount}\nInserted BitsDropReward rows: {summary.InsertedBitsDropRewardCount}\nMonster types with empty reward shells: {summary.MissingRewardTemplateTypeCount}\nTargets: Config mob spawn and reward tables", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"MapMonsterList import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// MapNpc calls ImportMerge instead of ImportReplace, and the caption changes to "Confirm
		// Merge Import". According to the dialog text, no rows are deleted, so its report has no
		// deleted counts.
		if (profile.Name == "MapNpc")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var result = MessageBox.Show(
				"This will merge missing NPC/map rows from MapNpc.xml into Asset.Npc.\n\nNo rows will be deleted. Existing Asset.Npc identity values and attached shop/portal child rows will be preserved.\n\nX/Y position and rotation stay XML-only because the current Asset.Npc table does not have matching columns.\n\nDo you want to continue?",
				"Confirm Merge Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("MapNpc merge import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting MapNpc merge import.");
				var summary = MapNpcAssetImporter.ImportMerge(_config.ConnectionString, xmlPath);
				statusValueLabel.Text = "Import complete";
				// ExistingMatchCount and IgnoredInvalidMapCount show how much of the XML was
				// skipped, next to the number of rows actually inserted.
				AppendLog($"MapNpc merge import complete. Inserted {summary.InsertedCount} missing rows into Asset.Npc. Existing matches preserved: {summary.ExistingMatchCount}. Ignored sentinel rows: {summary.IgnoredInvalidMapCount}.");
				MessageBox.Show($"Import completed successfully.\n\nInserted missing rows: {summary.InsertedCount}\nExisting XML rows already in DB: {summary.ExistingMatchCount}\nIgnored invalid/sentinel map rows: {summary.IgnoredInvalidMapCount}\nTarget: Asset.Npc\nMode: non-destructive merge insert", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"MapNpc import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// MapPortal uses ImportSync, which updates and inserts.
		// IgnoredInvalidDestinationPortalCount and XmlPortalCount are reported only in the dialog,
		// not in the log.
		if (profile.Name == "MapPortal")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var result = MessageBox.Show(
				"This will sync Asset.Portal from MapPortal.xml inside one transaction.\n\nImport behavior:\n- Update existing portal ids found in MapPortal.xml.\n- Insert missing portal ids from MapPortal.xml.\n- Preserve DB-only Asset.Portal rows because the current XML package does not contain every existing portal row.\n- Ignore rows with destination map 0 because they are not usable server warp targets.\n\nDo you want to continue?",
				"Confirm Portal Sync",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("MapPortal sync import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting MapPortal sync import.");
				var summary = MapPortalAssetImporter.ImportSync(_config.ConnectionString, xmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"MapPortal sync complete. Updated {summary.UpdatedPortalCount}, inserted {summary.InsertedPortalCount}, preserved DB-only {summary.PreservedDbOnlyPortalCount}.");
				MessageBox.Show($"Import completed successfully.\n\nUpdated existing portal rows: {summary.UpdatedPortalCount}\nInserted missing portal rows: {summary.InsertedPortalCount}\nDB-only portal rows preserved: {summary.PreservedDbOnlyPortalCount}\nIgnored invalid destination rows: {summary.IgnoredInvalidDestinationPortalCount}\nXML portal rows processed: {summary.XmlPortalCount}\nTarget: Asset.Portal\nMode: non-destructive sync", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"MapPortal import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// The Npc package passes two extra resolved files to ImportSync. The log lists inserted
		// and ignored counts, while the deleted child-row counts appear only in the dialog.
		if (profile.Name == "Npc")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var modelInfoXmlPath = ResolveNpcModelInfoXmlPath();
			var npcEventXmlPath = ResolveNpcEventXmlPath();
			var result = MessageBox.Show(
				"This will sync the server-used NPC package data from Npc.xml.\n\nImport behavior:\n- Insert missing Asset.Npc rows for NpcId/MapId pairs.\n- Rebuild NpcItem and NpcPortal child rows only for NPCs present in Npc.xml.\n- Existing Asset.Npc identity IDs are preserved.\n- Name, talk, model, type/display flags, ModelInfo.xml, and NpcEvent.xml stay XML-only.\n\nDo you want to continue?",
				"Confirm NPC Package Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("Npc package import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting Npc package import.");
				// The argument order is Npc.xml, model info, then NPC events. CheckProfile uses
				// the same order for both ValidateXml and AssessDatabase.
				var summary = NpcPackageImporter.ImportSync(_config.ConnectionString, xmlPath, modelInfoXmlPath, npcEventXmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"Npc import complete. Inserted NPC rows {summary.InsertedNpcCount}. Ignored no-map rows {summary.IgnoredNoMapNpcCount}, empty portal blocks {summary.IgnoredEmptyPortalCount}. Rebuilt child rows: items {summary.InsertedNpcItemCount}, portals {summary.InsertedNpcPortalCount}, portal entries {summary.InsertedNpcPortalAmountCount}, requirements {summary.InsertedNpcPortalRequirementCount}.");
				MessageBox.Show($"Import completed successfully.\n\nInserted missing Asset.Npc rows: {summary.InsertedNpcCount}\nIgnored no-map NPC rows: {summary.IgnoredNoMapNpcCount}\nIgnored empty portal blocks: {summary.IgnoredEmptyPortalCount}\nDeleted old NpcItem rows for XML NPCs: {summary.DeletedNpcItemCount}\nInserted NpcItem rows: {summary.InsertedNpcItemCount}\nDeleted old NpcPortal rows for XML NPCs: {summary.DeletedNpcPortalCount}\nInserted NpcPortal rows: {summary.InsertedNpcPortalCount}\nDeleted old portal entry rows: {summary.DeletedNpcPortalAmountCount}\nInserted portal entry rows: {summary.InsertedNpcPortalAmountCount}\nDeleted old portal requirement rows: {summary.DeletedNpcPortalRequirementCount}\nInserted portal requirement rows: {summary.InsertedNpcPortalRequirementCount}\nTargets: Asset.Npc, Asset.NpcItem, Asset.NpcPortal, Asset.NpcPortalsAmount, Asset.NpcPortals\nMode: preserve Asset.Npc identities, sync children for Npc.xml rows", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"Npc import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// Quest uses the replace pattern. UnsupportedRewardTypeCount appears only in the dialog,
		// where it is reported as rows that were inserted but not acted on.
		if (profile.Name == "Quest")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var result = MessageBox.Show(
				"This will delete and recreate all static Asset quest tables from Quest.xml inside one transaction.\n\nTargets:\n- Asset.Quest\n- Asset.QuestCondition\n- Asset.QuestGoal\n- Asset.QuestReward\n- Asset.QuestRewardObject\n- Asset.QuestSupply\n- Asset.QuestEvent\n\nCharacter.InProgressQuest and other player progress rows will not be touched.\n\nDo you want to continue?",
				"Confirm Quest Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("Quest replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting Quest replace import.");
				var summary = QuestAssetImporter.ImportReplace(_config.ConnectionString, xmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"Quest import complete. Deleted quests {summary.DeletedQuestCount}, conditions {summary.DeletedConditionCount}, goals {summary.DeletedGoalCount}, rewards {summary.DeletedRewardCount}, reward objects {summary.DeletedRewardObjectCount}, supplies {summary.DeletedSupplyCount}, events {summary.DeletedEventCount}. Inserted quests {summary.InsertedQuestCount}, conditions {summary.InsertedConditionCount}, goals {summary.InsertedGoalCount}, rewards {summary.InsertedRewardCount}, reward objects {summary.InsertedRewardObjectCount}, supplies {summary.InsertedSupplyCount}, events {summary.InsertedEventCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted Quest rows: {summary.DeletedQuestCount}\nDeleted Condition rows: {summary.DeletedConditionCount}\nDeleted Goal rows: {summary.DeletedGoalCount}\nDeleted Reward rows: {summary.DeletedRewardCount}\nDeleted RewardObject rows: {summary.DeletedRewardObjectCount}\nDeleted Supply rows: {summary.DeletedSupplyCount}\nDeleted Event rows: {summary.DeletedEventCount}\n\nInserted Quest rows: {summary.InsertedQuestCount}\nInserted Condition rows: {summary.InsertedConditionCount}\nInserted Goal rows: {summary.InsertedGoalCount}\nInserted Reward rows: {summary.InsertedRewardCount}\nInserted RewardObject rows: {summary.InsertedRewardObjectCount}\nInserted Supply rows: {summary.InsertedSupplyCount}\nInserted Event rows: {summary.InsertedEventCount}\nUnsupported reward type rows kept but ignored by current server switch: {summary.UnsupportedRewardTypeCount}\nTargets: Asset quest tables only", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"Quest import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// MapRegion calls ImportMergeReplace with two extra paths. The dialog describes replacing
		// rows only for maps found in MapRegion.xml, which is why the caption reads "Confirm
		// Targeted Merge Import".
		if (profile.Name == "MapRegion")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var buffRegionXmlPath = ResolveMapBuffRegionXmlPath();
			var limitEvoXmlPath = ResolveMapLimitEvoXmlPath();
			var result = MessageBox.Show(
				"This will update/insert Asset.MapRegionList for maps present in MapRegion.xml, then delete and recreate Asset.MapRegion rows only for those maps inside one transaction.\n\nUnrelated map region lists will be preserved. MapBuffRegion.xml and MapLimitEvo.xml stay client-side only because the current server schema has no matching tables for them.\n\nDo you want to continue?",
				"Confirm Targeted Merge Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("MapRegion targeted merge import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting MapRegion targeted merge import.");
				var summary = MapRegionAssetImporter.ImportMergeReplace(_config.ConnectionString, xmlPath, buffRegionXmlPath, limitEvoXmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"MapRegion import complete. Updated lists {summary.UpdatedMapRegionListCount}, inserted lists {summary.InsertedMapRegionListCount}, deleted regions {summary.DeletedMapRegionCount}, inserted regions {summary.InsertedMapRegionCount}. Client-only buff regions {summary.BuffRegionCount}, limit evo regions {summary.LimitEvoRegionCount}.");
				MessageBox.Show($"Import completed successfully.\n\nUpdated MapRegionList rows: {summary.UpdatedMapRegionListCount}\nInserted MapRegionList rows: {summary.InsertedMapRegionListCount}\nDeleted MapRegion rows for XML maps: {summary.DeletedMapRegionCount}\nInserted MapRegion rows: {summary.InsertedMapRegionCount}\nClient-only MapBuffRegion rows ignored: {summary.BuffRegionCount}\nClient-only MapLimitEvo rows ignored: {summary.LimitEvoRegionCount}\nTargets: Asset.MapRegionList, Asset.MapRegion", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"MapRegion import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return;
		}

		// Skill passes the tamer skill and area check paths. InvalidInvokeRateCount and
		// IgnoredMemorySkillCount are shown only in the dialog.
		if (profile.Name == "Skill")
		{
			var xmlPath = ResolveProfileXmlPath(profile);
			var tamerSkillXmlPath = ResolveSkillTamerSkillXmlPath();
			var areaCheckXmlPath = ResolveSkillAreaCheckXmlPath();
			var result = MessageBox.Show(
				"This will delete and recreate these Skill asset tables inside one transaction:\n\n- Asset.SkillInfo\n- Asset.SkillCode\n- Asset.SkillCodeApply\n- Asset.TamerSkill\n\nAreaCheck.xml stays client-side only. Invalid invoke-rate padding values are clamped to chance 0. s_nMemorySkill is not imported because the current DB column is tinyint and the server does not consume it.\n\nDo you want to continue?",
				"Confirm Skill Replace Import",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning);

			if (result != DialogResult.Yes)
			{
				AppendLog("Skill replace import canceled by user.");
				return;
			}

			try
			{
				statusValueLabel.Text = "Import running";
				AppendLog("Starting Skill replace import.");
				var summary = SkillAssetImporter.ImportReplace(_config.ConnectionString, xmlPath, tamerSkillXmlPath, areaCheckXmlPath);
				statusValueLabel.Text = "Import complete";
				AppendLog($"Skill import complete. Deleted SkillInfo {summary.DeletedSkillInfoCount}, SkillCode {summary.DeletedSkillCodeCount}, SkillCodeApply {summary.DeletedSkillCodeApplyCount}, TamerSkill {summary.DeletedTamerSkillCount}. Inserted SkillInfo {summary.InsertedSkillInfoCount}, SkillCode {summary.InsertedSkillCodeCount}, SkillCodeApply {summary.InsertedSkillCodeApplyCount}, TamerSkill {summary.InsertedTamerSkillCount}. AreaCheck client-only rows {summary.AreaCheckCount}.");
				MessageBox.Show($"Import completed successfully.\n\nDeleted SkillInfo rows: {summary.DeletedSkillInfoCount}\nDeleted SkillCode rows: {summary.DeletedSkillCodeCount}\nDeleted SkillCodeApply rows: {summary.DeletedSkillCodeApplyCount}\nDeleted TamerSkill rows: {summary.DeletedTamerSkillCount}\n\nInserted SkillInfo rows: {summary.InsertedSkillInfoCount}\nInserted SkillCode rows: {summary.InsertedSkillCodeCount}\nInserted SkillCodeApply rows: {summary.InsertedSkillCodeApplyCount}\nInserted TamerSkill rows: {summary.InsertedTamerSkillCount}\n\nClient-only AreaCheck rows ignored: {summary.AreaCheckCount}\nInvalid invoke-rate rows clamped to chance 0: {summary.InvalidInvokeRateCount}\ns_nMemorySkill rows ignored: {summary.IgnoredMemorySkillCount}\nTargets: Asset.SkillInfo, Asset.SkillCode, Asset.SkillCodeApply, Asset.TamerSkill", "Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				statusValueLabel.Text = "Import failed";
				AppendLog($"Skill import failed: {ex.Message}");
				MessageBox.Show(ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Skill is the last branch. A profile with SupportsImport true whose name matches none
			// of the branches passes every check and leaves the handler with no dialog, log entry
			// or status change.
			return;
		}
	}

	/// <summary>
	/// Validate and Preview differ only in the flag. The flag sets the wording of the status and
	/// dialogs and decides which importer method CheckProfile calls.
	/// </summary>
	private void validateButton_Click(object sender, EventArgs e)
	{
		RunProfileCheck(preview: false);
	}

	private void previewButton_Click(object sender, EventArgs e)
	{
		RunProfileCheck(preview: true);
	}

	/// <summary>
	/// Validate and Preview share one path: the selected profile's package is read by its class and
	/// every count of the summary is shown. Errors are caught and shown as import errors are.
	/// </summary>
	private void RunProfileCheck(bool preview)
	{
		// This is the same selection guard as the import handler. Unlike import, there is no early
		// config check, because only the database branches of CheckProfile need the connection
		// string.
		if (profileComboBox.SelectedItem is not ImportProfileViewModel profile)
		{
			return;
		}

		// One word drives every message. For example, preview true gives a status of "Preview
		// running", a log entry of "Starting Quest preview." and a dialog titled "Preview
		// Complete".
		string action = preview ? "Preview" : "Validation";
		try
		{
			statusValueLabel.Text = $"{action} running";
			AppendLog($"Starting {profile.Name} {action.ToLowerInvariant()}.");
			// CheckProfile returns object because each importer and inspector has its own summary
			// type. That is why the display below reads values through reflection rather than
			// typed properties.
			object summary = CheckProfile(profile, preview);
			// Every public property of the summary's runtime type becomes one "Name: value"
			// string. For example, a summary with DeletedCount 3 and InsertedCount 5 gives
			// "DeletedCount: 3" and "InsertedCount: 5". Reflection does not guarantee property
			// order, and a null property value prints as nothing after the colon. A null summary
			// would throw here and be reported by the catch.
			var values = summary.GetType().GetProperties().Select(x => $"{x.Name}: {x.GetValue(summary)}").ToList();
			statusValueLabel.Text = $"{action} complete";
			// The same strings are joined with ", " for the single-line log entry and with
			// newlines for the dialog, so the example above logs as "DeletedCount: 3,
			// InsertedCount: 5.".
			AppendLog($"{profile.Name} {action.ToLowerInvariant()} complete. {string.Join(", ", values)}.");
			MessageBox.Show($"{action} completed successfully.\n\n{string.Join("\n", values)}", $"{action} Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		catch (Exception ex)
		{
			// This catch also receives CheckProfile's own exceptions: the missing-config error
			// from the preview branches and the error for a profile with no check.
			statusValueLabel.Text = $"{action} failed";
			AppendLog($"{profile.Name} {action.ToLowerInvariant()} failed: {ex.Message}");
			MessageBox.Show(ex.Message, $"{action} Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// Validate reads the XML only. Preview compares it with the database where the profile's class
	/// can, which needs the config as import does; elsewhere it gives the same XML summary.
	/// </summary>
	private object CheckProfile(ImportProfileViewModel profile, bool preview)
	{
		// The main path is resolved before the switch, inside the caller's try. For an unknown
		// profile name, an exception from ResolveProfileXmlPath is therefore reported instead of
		// the "no XML check yet" message.
		var xmlPath = ResolveProfileXmlPath(profile);
		// Only the database branches ask for the connection string, so a missing config stops them
		// alone, with the message that import shows.
		string ConnectionString() => _config?.ConnectionString ?? throw new InvalidOperationException($"config.txt is missing or invalid.\n\nExpected path:\n{DatabaseHelper.GetConfigPath()}");

		// Only the matching arm is evaluated, so the extra resolvers and ConnectionString() run
		// only for that profile. Profiles whose arm does not test preview, such as Buff, Skill,
		// MasterCard or Weather, return the same XML-only summary from both buttons. Several names
		// here, from MapObject onward, have no import branch, so they can be checked but not
		// imported.
		return profile.Name switch
		{
			"Digimon_List" => DigimonBaseInfoImporter.ValidateXml(xmlPath),
			"Monster" => MonsterPackageImporter.ValidateXml(xmlPath, ResolveMonsterSkillXmlPath()),
			"Buff" => BuffAssetImporter.ValidateXml(xmlPath),
			"Achieve" => AchievementAssetImporter.ValidateXml(xmlPath, ResolveAchieveHeaderXmlPath()),
			"DigimonEvo" => DigimonEvolutionAssetImporter.ValidateXml(xmlPath, ResolveBattleEvoXmlPath()),
			"Digimon_Book" => DigimonBookAssetImporter.ValidateXml(xmlPath, ResolveDigimonBookDeckOptionXmlPath(), ResolveDigimonBookEncyclopediaExceptionXmlPath(), ResolveDigimonBookDeckCompositionXmlPath()),
			"DMBase" => DMBaseStatusApplyImporter.ValidateXml(xmlPath),
			"Event" => EventAssetImporter.ValidateXml(xmlPath),
			"ExtraExchange" => ExtraEvolutionAssetImporter.ValidateXml(xmlPath),
			"InfiniteWar" => InfiniteWarArenaDailyImporter.ValidateXml(xmlPath, ResolveInfiniteWarStageInfoXmlPath(), ResolveInfiniteWarSummonMonsterXmlPath(), ResolveInfiniteWarRankRewardXmlPath(), ResolveInfiniteWarAwardNpcXmlPath()),
			"ItemList" => ItemListAssetImporter.ValidateXml(xmlPath, ResolveItemMakingXmlPath(), ResolveItemAccessoryXmlPath(), ResolveItemXaiXmlPath()),
			"MapList" => MapAssetImporter.ValidateXml(xmlPath),
			"MapMonsterList" => preview ? MapMonsterListConfigImporter.AssessDatabase(ConnectionString(), xmlPath) : MapMonsterListConfigImporter.ValidateXml(xmlPath),
			"MapNpc" => preview ? MapNpcAssetImporter.AssessDatabase(ConnectionString(), xmlPath) : MapNpcAssetImporter.ValidateXml(xmlPath),
			"MapPortal" => preview ? MapPortalAssetImporter.AssessDatabase(ConnectionString(), xmlPath) : MapPortalAssetImporter.ValidateXml(xmlPath),
			"MapRegion" => preview
				? MapRegionAssetImporter.AssessDatabase(ConnectionString(), xmlPath, ResolveMapBuffRegionXmlPath(), ResolveMapLimitEvoXmlPath())
				: MapRegionAssetImporter.ValidateXml(xmlPath, ResolveMapBuffRegionXmlPath(), ResolveMapLimitEvoXmlPath()),
			"Npc" => preview
				? NpcPackageImporter.AssessDatabase(ConnectionString(), xmlPath, ResolveNpcModelInfoXmlPath(), ResolveNpcEventXmlPath())
				: NpcPackageImporter.ValidateXml(xmlPath, ResolveNpcModelInfoXmlPath(), ResolveNpcEventXmlPath()),
			"Quest" => preview ? QuestAssetImporter.AssessDatabase(ConnectionString(), xmlPath) : QuestAssetImporter.ValidateXml(xmlPath),
			"Skill" => SkillAssetImporter.ValidateXml(xmlPath, ResolveSkillTamerSkillXmlPath(), ResolveSkillAreaCheckXmlPath()),
			"MapObject" => preview ? MapObjectProfileInspector.AssessDatabase(ConnectionString(), xmlPath) : MapObjectProfileInspector.ValidateXml(xmlPath),
			"Reward" => preview ? RewardProfileInspector.AssessDatabase(ConnectionString(), xmlPath) : RewardProfileInspector.ValidateXml(xmlPath),
			"Ride" => preview ? RideProfileInspector.AssessDatabase(ConnectionString(), xmlPath) : RideProfileInspector.ValidateXml(xmlPath),
			"Scene" => preview ? SceneProfileInspector.AssessDatabase(ConnectionString(), xmlPath) : SceneProfileInspector.ValidatePackage(xmlPath),
			"ServerTransfer" => preview ? ServerTransferProfileInspector.AssessDatabase(ConnectionString(), xmlPath) : ServerTransferProfileInspector.ValidateXml(xmlPath),
			"Tactics" => preview ? TacticsProfileInspector.AssessDatabase(ConnectionString(), xmlPath) : TacticsProfileInspector.ValidatePackage(xmlPath),
			"MasterCard" => MasterCardProfileInspector.ValidatePackage(xmlPath),
			"Nature" => NatureProfileInspector.ValidatePackage(xmlPath),
			"New_Element" => NewElementProfileInspector.ValidatePackage(xmlPath),
			"Passive_Ability" => PassiveAbilityProfileInspector.ValidatePackage(xmlPath),
			"Talk" => TalkProfileInspector.ValidatePackage(xmlPath),
			"TimeCharge" => TimeChargeProfileInspector.ValidatePackage(xmlPath),
			"Tutorial" => TutorialProfileInspector.ValidateXml(xmlPath),
			"UIText" => UITextProfileInspector.ValidateXml(xmlPath),
			"Weather" => WeatherProfileInspector.ValidateXml(xmlPath),
			"WorldMap" => WorldMapProfileInspector.ValidatePackage(xmlPath),
			_ => throw new InvalidOperationException($"Profile '{profile.Name}' has no XML check yet.")
		};
	}
}
