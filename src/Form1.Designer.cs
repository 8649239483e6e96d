using System.Diagnostics;
using XmlTool.Importers;

namespace XmlTool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Designer layout; the validate, preview and import buttons start disabled.
        /// </summary>
        private void InitializeComponent()
        {
            titleLabel = new Label();
            subtitleLabel = new Label();
            testConnectionButton = new Button();
            profileGroupBox = new GroupBox();
            profileComboBox = new ComboBox();
            profileLabel = new Label();
            descriptionLabel = new Label();
            descriptionValueLabel = new Label();
            xmlPathLabel = new Label();
            xmlPathValueTextBox = new TextBox();
            targetsGroupBox = new GroupBox();
            targetTablesListBox = new ListBox();
            notesGroupBox = new GroupBox();
            notesListBox = new ListBox();
            actionsGroupBox = new GroupBox();
            importButton = new Button();
            previewButton = new Button();
            validateButton = new Button();
            statusLabel = new Label();
            statusValueLabel = new Label();
            activityLogLabel = new Label();
            activityLogTextBox = new TextBox();
            profileGroupBox.SuspendLayout();
            targetsGroupBox.SuspendLayout();
            notesGroupBox.SuspendLayout();
            actionsGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // titleLabel
            // 
            titleLabel.AutoSize = true;
            titleLabel.Font = new Font("Segoe UI", 22F, FontStyle.Bold);
            titleLabel.Location = new Point(27, 18);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new Size(283, 41);
            titleLabel.TabIndex = 0;
            titleLabel.Text = "DGMO DB Importer";
            // 
            // subtitleLabel
            // 
            subtitleLabel.AutoSize = true;
            subtitleLabel.ForeColor = Color.DimGray;
            subtitleLabel.Location = new Point(31, 66);
            subtitleLabel.Name = "subtitleLabel";
            subtitleLabel.Size = new Size(402, 15);
            subtitleLabel.TabIndex = 1;
            subtitleLabel.Text = "Profile-based importer for client XML packages and their mapped SQL tables.";
            // 
            // testConnectionButton
            // 
            testConnectionButton.Location = new Point(654, 30);
            testConnectionButton.Name = "testConnectionButton";
            testConnectionButton.Size = new Size(134, 31);
            testConnectionButton.TabIndex = 2;
            testConnectionButton.Text = "Test DB Connection";
            testConnectionButton.UseVisualStyleBackColor = true;
            testConnectionButton.Click += testConnectionButton_Click;
            // 
            // profileGroupBox
            // 
            profileGroupBox.Controls.Add(profileComboBox);
            profileGroupBox.Controls.Add(profileLabel);
            profileGroupBox.Controls.Add(descriptionLabel);
            profileGroupBox.Controls.Add(descriptionValueLabel);
            profileGroupBox.Controls.Add(xmlPathLabel);
            profileGroupBox.Controls.Add(xmlPathValueTextBox);
            profileGroupBox.Location = new Point(31, 102);
            profileGroupBox.Name = "profileGroupBox";
            profileGroupBox.Size = new Size(757, 145);
            profileGroupBox.TabIndex = 3;
            profileGroupBox.TabStop = false;
            profileGroupBox.Text = "Import Profile";
            // 
            // profileComboBox
            // 
            profileComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            profileComboBox.FormattingEnabled = true;
            profileComboBox.Location = new Point(121, 29);
            profileComboBox.Name = "profileComboBox";
            profileComboBox.Size = new Size(238, 23);
            profileComboBox.TabIndex = 1;
            profileComboBox.SelectedIndexChanged += profileComboBox_SelectedIndexChanged;
            // 
            // profileLabel
            // 
            profileLabel.AutoSize = true;
            profileLabel.Location = new Point(21, 32);
            profileLabel.Name = "profileLabel";
            profileLabel.Size = new Size(72, 15);
            profileLabel.TabIndex = 0;
            profileLabel.Text = "Profile name";
            // 
            // descriptionLabel
            // 
            descriptionLabel.AutoSize = true;
            descriptionLabel.Location = new Point(21, 65);
            descriptionLabel.Name = "descriptionLabel";
            descriptionLabel.Size = new Size(67, 15);
            descriptionLabel.TabIndex = 2;
            descriptionLabel.Text = "Description";
            // 
            // descriptionValueLabel
            // 
            descriptionValueLabel.BorderStyle = BorderStyle.FixedSingle;
            descriptionValueLabel.Location = new Point(121, 65);
            descriptionValueLabel.Name = "descriptionValueLabel";
            descriptionValueLabel.Size = new Size(611, 42);
            descriptionValueLabel.TabIndex = 3;
            descriptionValueLabel.Text = "-";
            // 
            // xmlPathLabel
            // 
            xmlPathLabel.AutoSize = true;
            xmlPathLabel.Location = new Point(21, 119);
            xmlPathLabel.Name = "xmlPathLabel";
            xmlPathLabel.Size = new Size(54, 15);
            xmlPathLabel.TabIndex = 4;
            xmlPathLabel.Text = "XML path";
            // 
            // xmlPathValueTextBox
            // 
            xmlPathValueTextBox.Location = new Point(121, 116);
            xmlPathValueTextBox.Name = "xmlPathValueTextBox";
            xmlPathValueTextBox.ReadOnly = true;
            xmlPathValueTextBox.Size = new Size(611, 23);
            xmlPathValueTextBox.TabIndex = 5;
            // 
            // targetsGroupBox
            // 
            targetsGroupBox.Controls.Add(targetTablesListBox);
            targetsGroupBox.Location = new Point(31, 266);
            targetsGroupBox.Name = "targetsGroupBox";
            targetsGroupBox.Size = new Size(364, 165);
            targetsGroupBox.TabIndex = 4;
            targetsGroupBox.TabStop = false;
            targetsGroupBox.Text = "Target Tables";
            // 
            // targetTablesListBox
            // 
            targetTablesListBox.FormattingEnabled = true;
            targetTablesListBox.ItemHeight = 15;
            targetTablesListBox.Location = new Point(18, 28);
            targetTablesListBox.Name = "targetTablesListBox";
            targetTablesListBox.Size = new Size(328, 124);
            targetTablesListBox.TabIndex = 0;
            // 
            // notesGroupBox
            // 
            notesGroupBox.Controls.Add(notesListBox);
            notesGroupBox.Location = new Point(424, 266);
            notesGroupBox.Name = "notesGroupBox";
            notesGroupBox.Size = new Size(364, 165);
            notesGroupBox.TabIndex = 5;
            notesGroupBox.TabStop = false;
            notesGroupBox.Text = "Profile Notes";
            // 
            // notesListBox
            // 
            notesListBox.FormattingEnabled = true;
            notesListBox.ItemHeight = 15;
            notesListBox.Location = new Point(18, 28);
            notesListBox.Name = "notesListBox";
            notesListBox.Size = new Size(328, 124);
            notesListBox.TabIndex = 0;
            // 
            // actionsGroupBox
            // 
            actionsGroupBox.Controls.Add(importButton);
            actionsGroupBox.Controls.Add(previewButton);
            actionsGroupBox.Controls.Add(validateButton);
            actionsGroupBox.Controls.Add(statusLabel);
            actionsGroupBox.Controls.Add(statusValueLabel);
            actionsGroupBox.Location = new Point(31, 448);
            actionsGroupBox.Name = "actionsGroupBox";
            actionsGroupBox.Size = new Size(757, 91);
            actionsGroupBox.TabIndex = 6;
            actionsGroupBox.TabStop = false;
            actionsGroupBox.Text = "Actions";
            // 
            // importButton
            // 
            importButton.Enabled = false;
            importButton.Location = new Point(592, 34);
            importButton.Name = "importButton";
            importButton.Size = new Size(140, 32);
            importButton.TabIndex = 4;
            importButton.Text = "Import Profile";
            importButton.UseVisualStyleBackColor = true;
            importButton.Click += importButton_Click;
            // 
            // previewButton
            // 
            previewButton.Enabled = false;
            previewButton.Location = new Point(446, 34);
            previewButton.Name = "previewButton";
            previewButton.Size = new Size(126, 32);
            previewButton.TabIndex = 3;
            previewButton.Text = "Preview";
            previewButton.UseVisualStyleBackColor = true;
            previewButton.Click += previewButton_Click;
            // 
            // validateButton
            // 
            validateButton.Enabled = false;
            validateButton.Location = new Point(300, 34);
            validateButton.Name = "validateButton";
            validateButton.Size = new Size(126, 32);
            validateButton.TabIndex = 2;
            validateButton.Text = "Validate";
            validateButton.UseVisualStyleBackColor = true;
            validateButton.Click += validateButton_Click;
            // 
            // statusLabel
            // 
            statusLabel.AutoSize = true;
            statusLabel.Location = new Point(20, 28);
            statusLabel.Name = "statusLabel";
            statusLabel.Size = new Size(39, 15);
            statusLabel.TabIndex = 0;
            statusLabel.Text = "Status";
            // 
            // statusValueLabel
            // 
            statusValueLabel.AutoSize = true;
            statusValueLabel.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            statusValueLabel.Location = new Point(20, 50);
            statusValueLabel.Name = "statusValueLabel";
            statusValueLabel.Size = new Size(44, 19);
            statusValueLabel.TabIndex = 1;
            statusValueLabel.Text = "Ready";
            // 
            // activityLogLabel
            // 
            activityLogLabel.AutoSize = true;
            activityLogLabel.Location = new Point(31, 556);
            activityLogLabel.Name = "activityLogLabel";
            activityLogLabel.Size = new Size(69, 15);
            activityLogLabel.TabIndex = 7;
            activityLogLabel.Text = "Activity Log";
            // 
            // activityLogTextBox
            // 
            activityLogTextBox.Location = new Point(31, 578);
            activityLogTextBox.Multiline = true;
            activityLogTextBox.Name = "activityLogTextBox";
            activityLogTextBox.ReadOnly = true;
            activityLogTextBox.ScrollBars = ScrollBars.Vertical;
            activityLogTextBox.Size = new Size(757, 122);
            activityLogTextBox.TabIndex = 8;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            ClientSize = new Size(822, 723);
            Controls.Add(activityLogTextBox);
            Controls.Add(activityLogLabel);
            Controls.Add(actionsGroupBox);
            Controls.Add(notesGroupBox);
            Controls.Add(targetsGroupBox);
            Controls.Add(profileGroupBox);
            Controls.Add(testConnectionButton);
            Controls.Add(subtitleLabel);
            Controls.Add(titleLabel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "DGMO DB Importer";
            Load += Form1_Load;
            profileGroupBox.ResumeLayout(false);
            profileGroupBox.PerformLayout();
            targetsGroupBox.ResumeLayout(false);
            notesGroupBox.ResumeLayout(false);
            actionsGroupBox.ResumeLayout(false);
            actionsGroupBox.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        private sealed class ImportProfileViewModel
        {
            /// <summary>
            /// Takes copies of the sequences with ToList, so later changes to the caller's
            /// collections do not show in the profile.
            /// </summary>
            public ImportProfileViewModel(
                string name,
                string description,
                string xmlPath,
                IEnumerable<string> targetTables,
                IEnumerable<string> notes,
                bool supportsValidation,
                bool supportsImport,
                string status)
            {
                Name = name;
                Description = description;
                XmlPath = xmlPath;
                TargetTables = targetTables.ToList();
                Notes = notes.ToList();
                SupportsValidation = supportsValidation;
                SupportsImport = supportsImport;
                StatusText = status;
            }

            public string Name { get; }
            public string Description { get; }
            public string XmlPath { get; }
            public List<string> TargetTables { get; }
            public List<string> Notes { get; }
            public bool SupportsValidation { get; }
            public bool SupportsImport { get; }
            public string StatusText { get; }

            /// <summary>
            /// The combo box shows items through ToString, so each profile is listed by its Name.
            /// </summary>
            public override string ToString() => Name;
        }
    }
}
