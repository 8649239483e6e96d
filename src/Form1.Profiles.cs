/*
 * Builds the import profile list held in the shared _profiles field and binds it to the profile
 * combo box, so the selected value is a profile name. InitializeProfiles must run BuildProfiles
 * first, so that the combo box binds to the finished list. Supported profiles are added first,
 * then planned profiles. Discovered placeholder profiles come last and receive the names already
 * present. The whole list is then sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace XmlTool
{
    public partial class Form1 : Form
    {
        private void InitializeProfiles()
        {
            BuildProfiles();

            // Display and value both use Name, so SelectedValue yields the profile name rather
            // than the view model.
            profileComboBox.DisplayMember = nameof(ImportProfileViewModel.Name);
            profileComboBox.ValueMember = nameof(ImportProfileViewModel.Name);
            // Clearing the source first makes the combo box rebind, because assigning the same
            // list instance again would not refresh its items.
            profileComboBox.DataSource = null;
            profileComboBox.DataSource = _profiles;

            // Setting SelectedIndex to 0 on an empty combo box throws, so the selection is only
            // set when at least one profile exists.
            if (_profiles.Count > 0)
            {
                profileComboBox.SelectedIndex = 0;
            }
        }

        private void BuildProfiles()
        {
            // Clearing first keeps repeated calls from duplicating profiles.
            _profiles.Clear();

            _profiles.AddRange(CreateSupportedProfiles());
            _profiles.AddRange(CreateKnownPlannedProfiles());

            // The set is built only after the supported and planned profiles are added, so
            // discovery sees their names. It ignores case, so "buff" counts as the existing
            // "Buff".
            HashSet<string> existingNames = new HashSet<string>(
                _profiles.Select(x => x.Name),
                StringComparer.OrdinalIgnoreCase);

            foreach (ImportProfileViewModel discovered in DiscoverPlaceholderProfiles(existingNames))
            {
                _profiles.Add(discovered);
            }

            // The final sort decides combo order: Buff, Digimon_List, Monster, with the other
            // profiles ordered among them by name. Index 0 is therefore the alphabetically first
            // profile, not the first supported one.
            _profiles.Sort((left, right) => string.Compare(left.Name, right.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// As an iterator, this creates new view models on every enumeration. XML paths are
        /// relative and use backslash separators.
        /// </summary>
        private static IEnumerable<ImportProfileViewModel> CreateSupportedProfiles()
        {
            yield return new ImportProfileViewModel(
                name: "Digimon_List",
                description: "Imports Digimon base records from DigimonList.xml into the main digimon table.",
                xmlPath: @"Digimon_List\DigimonList.xml",
                targetTables: new[] { "Asset.DigimonBaseInfo" },
                notes: new[]
                {
                    "Client-only fields stay in XML and are ignored by SQL import.",
                    "This profile replaces Asset.DigimonBaseInfo inside a transaction.",
                    "Saved Digimon/evolution references to types missing from DigimonList.xml are removed before replace.",
                    "Identity values are rebuilt in XML order so the table stays consistent after replace."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            // This one profile spans three target tables, fed from more than one XML file.
            yield return new ImportProfileViewModel(
                name: "Monster",
                description: "Imports base monster rows and monster skill rows from the Monster package.",
                xmlPath: @"Monster\Monster.xml",
                targetTables: new[]
                {
                    "Asset.MonsterBaseInfo",
                    "Asset.MonsterSkill",
                    "Asset.MonsterSkillInfo"
                },
                notes: new[]
                {
                    "Monster.xml feeds Asset.MonsterBaseInfo.",
                    "MonsterSkill.xml feeds Asset.MonsterSkill and Asset.MonsterSkillInfo.",
                    "MonsterHit.xml stays client-only because there is no matching Asset hit table.",
                    "MonsterSkillTerms.xml stays client-only for now because there is no matching Asset terms/range table."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");

            yield return new ImportProfileViewModel(
                name: "Buff",
                description: "Imports the server-used buff rows from Buff.xml into Asset.Buff.",
                xmlPath: @"Buff\Buff.xml",
                targetTables: new[] { "Asset.Buff" },
                notes: new[]
                {
                    "Buff.xml maps cleanly to Asset.Buff for core gameplay fields.",
                    "Ignored on SQL import: comment, icon, delete flag, and effect file.",
                    "This profile replaces Asset.Buff inside one transaction.",
                    "Identity values are rebuilt in XML order so the table stays consistent after replace."
                },
                supportsValidation: true,
                supportsImport: true,
                status: "Ready");
        }
    }
}
