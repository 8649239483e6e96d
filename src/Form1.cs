/*
 * Windows Forms window for choosing an import profile and checking the database connection. The
 * configuration is either passed in or loaded by the parameterless constructor, and it may be null
 * there; the load handler reports that, and the profile handler then keeps import disabled.
 * Choosing a profile refreshes the description, XML path, target tables and notes, and enables the
 * buttons according to that profile's flags. The handlers shown write their results to the status
 * label and the activity log.
 */
namespace XmlTool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Null when the parameterless constructor could not load a configuration; the load and
        /// profile handlers check it.
        /// </summary>
        private readonly ImporterConfig? _config;

        private Label titleLabel;
        private Label subtitleLabel;
        private Button testConnectionButton;
        private GroupBox profileGroupBox;
        private ComboBox profileComboBox;
        private Label profileLabel;
        private Label descriptionLabel;
        private Label descriptionValueLabel;
        private Label xmlPathLabel;
        private TextBox xmlPathValueTextBox;
        private GroupBox targetsGroupBox;
        private ListBox targetTablesListBox;
        private GroupBox notesGroupBox;
        private ListBox notesListBox;
        private GroupBox actionsGroupBox;
        private Button importButton;
        private Button previewButton;
        private Button validateButton;
        private Label statusLabel;
        private Label statusValueLabel;
        private Label activityLogLabel;
        private TextBox activityLogTextBox;

        private readonly List<ImportProfileViewModel> _profiles = [];

        private System.ComponentModel.IContainer? components = null;

        public Form1(ImporterConfig config)
        {
            // Set before the component and profile setup so that anything they trigger already
            // sees the configuration.
            _config = config;
            InitializeComponent();
            InitializeProfiles();
        }

        public Form1()
        {
            // The form still opens when this yields null; Form1_Load then shows the problem
            // instead of failing.
            _config = TryLoadConfig();
            InitializeComponent();
            InitializeProfiles();
        }

        private void Form1_Load(object? sender, EventArgs e)
        {
            // Returns early, so the configuration paths are not logged and no profile status is
            // shown.
            if (_config == null)
            {
                statusValueLabel.Text = "Config missing";
                AppendLog($"config.txt is missing or invalid. Expected at: {DatabaseHelper.GetConfigPath()}");
                return;
            }

            AppendLog($"Loaded config from: {_config.ConfigPath}");
            AppendLog($"XML root path: {_config.XmlRootPath}");

            if (profileComboBox.SelectedItem is ImportProfileViewModel profile)
                statusValueLabel.Text = profile.StatusText;
        }

        private void testConnectionButton_Click(object? sender, EventArgs e)
        {
            // The outcome comes back as a flag plus a message; only the dialog shows the message,
            // while the log gets fixed text.
            bool ok = DatabaseHelper.TestConnection(out string message);
            statusValueLabel.Text = ok ? "Connection OK" : "Connection Error";
            AppendLog(ok ? "Database connection successful." : "Database connection failed.");
            MessageBox.Show(
                message,
                ok ? "Connection OK" : "Connection Error",
                MessageBoxButtons.OK,
                ok ? MessageBoxIcon.Information : MessageBoxIcon.Error
            );
        }

        private void profileComboBox_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (profileComboBox.SelectedItem is not ImportProfileViewModel profile)
                return;

            descriptionValueLabel.Text = profile.Description;
            xmlPathValueTextBox.Text = ResolveProfileXmlPath(profile);

            // Redrawing is paused while each list is cleared and refilled, then resumed.
            targetTablesListBox.BeginUpdate();
            targetTablesListBox.Items.Clear();
            foreach (var table in profile.TargetTables)
                targetTablesListBox.Items.Add(table);
            targetTablesListBox.EndUpdate();

            notesListBox.BeginUpdate();
            notesListBox.Items.Clear();
            foreach (var note in profile.Notes)
                notesListBox.Items.Add(note);
            notesListBox.EndUpdate();

            // Validate and preview share one flag, and import also needs a configuration, so
            // import stays off without one even for profiles that support it.
            validateButton.Enabled = profile.SupportsValidation;
            previewButton.Enabled = profile.SupportsValidation;
            importButton.Enabled = profile.SupportsImport && _config != null;

            statusValueLabel.Text = profile.StatusText;
            AppendLog($"Profile selected: {profile.Name}");
        }
    }
}
