using System.Reflection;
using XmlTool;

namespace XmlTool.Tests;

/// <summary>
/// Opens the program's window and presses its buttons as a user would. Each dialog the form opens
/// is answered with Yes (or closed) by a timer, and its caption is kept.
/// </summary>
internal sealed class FormDriver : IDisposable
{
    public Form1 Form { get; }
    public List<string> DialogCaptions { get; } = [];

    public FormDriver(ImporterConfig? config)
    {
        Form = config is null ? new Form1() : new Form1(config);
        Form.Show();
        Application.DoEvents();
    }

    public static ImporterConfig Config(string xmlRoot, string connectionString = "") => new()
    {
        ConfigPath = "test",
        XmlRootPath = xmlRoot,
        ConnectionString = connectionString
    };

    public static string FixtureRoot => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fixtures");

    /// <summary>A new XML root holding a copy of one profile's fixture package, free to change.</summary>
    public static string CopyFixture(string profile)
    {
        var root = Path.Combine(Path.GetTempPath(), "xmltool-tests", Guid.NewGuid().ToString("N"));
        var target = Directory.CreateDirectory(Path.Combine(root, profile)).FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(FixtureRoot, profile)))
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
        return root;
    }

    public T Control<T>(string name) =>
        (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Form);

    public ComboBox Profiles => Control<ComboBox>("profileComboBox");
    public string Status => Control<Label>("statusValueLabel").Text;
    public string Log => Control<TextBox>("activityLogTextBox").Text;

    public void Select(string profile)
    {
        Profiles.SelectedIndex = Profiles.Items.Cast<object>().Select(x => x.ToString()).ToList().IndexOf(profile);
    }

    /// <summary>Presses a button and returns what the Activity Log gained.</summary>
    public string Press(string buttonName)
    {
        using var timer = new System.Windows.Forms.Timer { Interval = 20 };
        timer.Tick += (_, _) =>
        {
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(x => x != Form && x.Visible).ToList())
            {
                DialogCaptions.Add(dialog.Text);
                dialog.DialogResult = DialogResult.Yes;
            }
        };
        var logLength = Log.Length;
        timer.Start();
        Control<Button>(buttonName).PerformClick();
        timer.Stop();
        return Log.Substring(logLength);
    }

    public void Dispose()
    {
        Form.Dispose();
    }
}
