namespace XmlTool
{
    /// <summary>
    /// Entry point of the desktop tool.
    /// </summary>
    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://learn.microsoft.com/en-us/dotnet/framework/winforms/application-configuration-and-startup
            ApplicationConfiguration.Initialize();
            // The message loop runs on this STA thread until the main form closes.
            Application.Run(new Form1());
        }
    }
}
