/*
 * Works out where the importer's XML input lives, lists XML packages that have no import mapping
 * yet, and keeps the form's activity log. Every resolver first uses XmlRootPath from the loaded
 * _config. When _config is null, for example because TryLoadConfig swallowed a load failure, it
 * searches upward from the executable for a repository root and tries two fixed XML folders under
 * it in order. DiscoverPlaceholderProfiles gets its root from ResolveXmlRootDirectory, so
 * discovery and per-file lookups share one location. The resolvers don't check that a configured
 * path exists; callers must handle a returned path that is missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace XmlTool
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Lazily yields one disabled placeholder profile per immediate subfolder of the XML root,
		/// then one for a root-level Model.xml. existingNames belongs to the caller and is changed
		/// during enumeration: a name already in the set, such as a profile with a real mapping, is
		/// skipped, and each name yielded here is added. Because this is an iterator, nothing runs
		/// and the set is untouched until the result is enumerated. A second enumeration yields
		/// nothing, since the first pass already claimed every name.
		/// </summary>
		private IEnumerable<ImportProfileViewModel> DiscoverPlaceholderProfiles(HashSet<string> existingNames)
		{
			string xmlRoot = ResolveXmlRootDirectory();
			// A missing root gives an empty sequence rather than an exception.
			if (!Directory.Exists(xmlRoot))
			{
				yield break;
			}

			DirectoryInfo[] directories = new DirectoryInfo(xmlRoot).GetDirectories();
			// Sorting case-insensitively keeps the listed order stable whatever order the file
			// system returns folders in.
			foreach (DirectoryInfo directory in directories.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase))
			{
				// Add returns false when the name is already present under the set's own comparer,
				// so whether "Items" and "items" collide depends on how the caller built the set.
				if (!existingNames.Add(directory.Name))
				{
					continue;
				}

				// Counts .xml files in the folder and all of its subfolders. A folder with no XML
				// is still listed, with the summary "0 XML files discovered."; exactly one file
				// gets the singular wording.
				int xmlFileCount = directory.GetFiles("*.xml", SearchOption.AllDirectories).Length;
				string xmlSummary = xmlFileCount == 1 ? "1 XML file discovered." : $"{xmlFileCount} XML files discovered.";
				// Both support flags are false, so these entries can be shown but never validated
				// or imported.
				yield return new ImportProfileViewModel(directory.Name, "XML package discovered for " + directory.Name + ". SQL mapping has not been implemented yet.", directory.Name, new[] { "SQL mapping pending" }, new[] { xmlSummary, "The XML package is available from BinXmlConverter2 output.", "This profile is listed so we can plan DB mapping package by package.", "Import stays disabled until we confirm the target table design." }, supportsValidation: false, supportsImport: false, "Mapping pending");
			}

			string modelFile = Path.Combine(xmlRoot, "Model.xml");
			// The short-circuit means "Model" is only claimed in the set when Model.xml actually
			// exists.
			if (File.Exists(modelFile) && existingNames.Add("Model"))
			{
				yield return new ImportProfileViewModel("Model", "Model.dat XML package discovered. SQL mapping has not been implemented yet.", Path.GetFileName(modelFile), new[] { "SQL mapping pending" }, new[] { "1 XML file discovered.", "Model.dat is visible in the importer for planning.", "Import stays disabled until we confirm whether it belongs in SQL." }, supportsValidation: false, supportsImport: false, "Mapping pending");
			}
		}

		private void AppendLog(string message)
		{
			// Local clock time only, with no date, so entries from different days look alike.
			string line = $"[{DateTime.Now:HH:mm:ss}] {message}";
			// A newline goes before every entry after the first, so the box never ends with a
			// blank line.
			if (activityLogTextBox.TextLength > 0)
			{
				activityLogTextBox.AppendText(Environment.NewLine);
			}

			activityLogTextBox.AppendText(line);
		}

		/// <summary>
		/// Any exception from LoadConfig, of whatever type, becomes null. Callers treat null as "no
		/// config" and fall back to the repository search, so the cause of the failure is not kept.
		/// </summary>
		private static ImporterConfig TryLoadConfig()
		{
			try
			{
				return DatabaseHelper.LoadConfig();
			}
			catch
			{
				return null;
			}
		}

		private string ResolveProfileXmlPath(ImportProfileViewModel profile)
		{
			// The configured root wins and is combined without an existence check. If
			// profile.XmlPath is absolute, Path.Combine returns it unchanged and the root is
			// ignored.
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, profile.XmlPath);
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", profile.XmlPath),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", profile.XmlPath)
			};
			// PathExists accepts folders as well as files, so a profile whose XmlPath names a
			// package folder still matches. When neither candidate exists, the first one is
			// returned anyway, giving callers a concrete path to report.
			return candidates.FirstOrDefault(PathExists) ?? candidates[0];
		}

		/// <summary>
		/// Same lookup as ResolveProfileXmlPath but for a fixed relative file, and it uses
		/// File.Exists only, so a folder with that name does not count as a match.
		/// </summary>
		private string ResolveMonsterSkillXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "Monster\\MonsterSkill.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "Monster\\MonsterSkill.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "Monster\\MonsterSkill.xml")
			};
			// If only the second candidate exists it is chosen; if neither exists the first is
			// returned even though it is missing.
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveSkillTamerSkillXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "Skill\\TamerSkill.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "Skill\\TamerSkill.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "Skill\\TamerSkill.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveSkillAreaCheckXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "Skill\\AreaCheck.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "Skill\\AreaCheck.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "Skill\\AreaCheck.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveAchieveHeaderXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "Achieve\\AchieveHeader.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "Achieve\\AchieveHeader.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "Achieve\\AchieveHeader.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveBattleEvoXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "DigimonEvo\\BattleEvo.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "DigimonEvo\\BattleEvo.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "DigimonEvo\\BattleEvo.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveDigimonBookDeckOptionXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "Digimon_Book\\DeckOption.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "Digimon_Book\\DeckOption.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "Digimon_Book\\DeckOption.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveDigimonBookEncyclopediaExceptionXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "Digimon_Book\\EncyclopediaException.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "Digimon_Book\\EncyclopediaException.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "Digimon_Book\\EncyclopediaException.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveDigimonBookDeckCompositionXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "Digimon_Book\\DeckComposition.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "Digimon_Book\\DeckComposition.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "Digimon_Book\\DeckComposition.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveInfiniteWarStageInfoXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "InfiniteWar\\StageInfo.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "InfiniteWar\\StageInfo.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "InfiniteWar\\StageInfo.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveInfiniteWarSummonMonsterXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "InfiniteWar\\SummonMonster.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "InfiniteWar\\SummonMonster.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "InfiniteWar\\SummonMonster.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveInfiniteWarRankRewardXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "InfiniteWar\\RankReward.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "InfiniteWar\\RankReward.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "InfiniteWar\\RankReward.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveInfiniteWarAwardNpcXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "InfiniteWar\\AwardNpc.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "InfiniteWar\\AwardNpc.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "InfiniteWar\\AwardNpc.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveItemMakingXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "ItemList\\ItemMaking.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "ItemList\\ItemMaking.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "ItemList\\ItemMaking.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		/// <summary>
		/// The relative path is matched exactly as written. If it differs from the name on disk,
		/// the fallback quietly returns the missing first candidate.
		/// </summary>
		private string ResolveItemAccessoryXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "ItemList\\ItemAcessorys.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "ItemList\\ItemAcessorys.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "ItemList\\ItemAcessorys.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveItemXaiXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "ItemList\\ItemXai.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "ItemList\\ItemXai.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "ItemList\\ItemXai.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveNpcModelInfoXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "Npc\\ModelInfo.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "Npc\\ModelInfo.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "Npc\\ModelInfo.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		/// <summary>
		/// Like every resolver here, ResolveRepositoryRoot is called once per candidate, so the
		/// upward directory walk runs twice on each call.
		/// </summary>
		private string ResolveNpcEventXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "Npc\\NpcEvent.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "Npc\\NpcEvent.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "Npc\\NpcEvent.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveMapBuffRegionXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "MapRegion\\MapBuffRegion.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "MapRegion\\MapBuffRegion.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "MapRegion\\MapBuffRegion.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		private string ResolveMapLimitEvoXmlPath()
		{
			if (_config != null)
			{
				return Path.Combine(_config.XmlRootPath, "MapRegion\\MapLimitEvo.xml");
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML", "MapRegion\\MapLimitEvo.xml"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML", "MapRegion\\MapLimitEvo.xml")
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		/// <summary>
		/// Walks from AppContext.BaseDirectory through each parent up to the drive root. The first
		/// ancestor that contains both named folders is returned. For a build output several levels
		/// deep, the walk checks the output folder, then each parent in turn, stopping at the first
		/// that has both.
		/// </summary>
		private static string ResolveRepositoryRoot()
		{
			for (DirectoryInfo? dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				bool hasGameProject = Directory.Exists(Path.Combine(dir.FullName, "DMO_GSP_Ver487"));
				bool hasToolProject = Directory.Exists(Path.Combine(dir.FullName, "DProject_vs2022"));
				// Both folders must be present, because the fallback candidates reach into each of
				// them.
				if (hasGameProject && hasToolProject)
				{
					return dir.FullName;
				}
			}

			// With no matching ancestor, the executable's own folder becomes the root. The
			// candidates then point under it and normally won't exist, so resolvers return a
			// missing path rather than failing.
			return AppContext.BaseDirectory;
		}

		private string ResolveXmlRootDirectory()
		{
			// The configured root is returned as-is, even when that folder does not exist;
			// DiscoverPlaceholderProfiles then yields nothing.
			if (_config != null)
			{
				return _config.XmlRootPath;
			}

			string[] candidates = new[]
			{
				Path.Combine(ResolveRepositoryRoot(), "DMO_GSP_Ver487\\XML"),
				Path.Combine(ResolveRepositoryRoot(), "DProject_vs2022\\Tool\\BinXmlConverter2\\bin\\Debug\\net8.0-windows\\XML")
			};
			// Directory.Exists is used here because the result is a folder root, not a file.
			return candidates.FirstOrDefault(Directory.Exists) ?? candidates[0];
		}

		/// <summary>
		/// True for either a file or a folder, so callers cannot tell which one matched.
		/// </summary>
		private static bool PathExists(string path)
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		/// <summary>
		/// Releases designer-created components when called through Dispose, and skips them when
		/// called from a finalizer, where disposing is false.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components stays null when the designer added nothing that needs it.
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
