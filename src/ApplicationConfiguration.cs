namespace XmlTool
{
    /// <summary>
    /// The start-up settings that newer SDKs generate for Windows Forms projects; net48 has no
    /// generator, so they are written out here.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
