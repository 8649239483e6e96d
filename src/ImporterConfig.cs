namespace XmlTool
{
    /// <summary>
    /// The settings read from config.txt: where the exported XML packages are and which database
    /// the importers write to.
    /// </summary>
    public sealed class ImporterConfig
    {
        public string ConfigPath { get; init; } = string.Empty;
        public string XmlRootPath { get; init; } = string.Empty;
        public string ConnectionString { get; init; } = string.Empty;
    }
}
