using Microsoft.Data.SqlClient;

namespace XmlTool
{
    /// <summary>
    /// Reads config.txt beside the program and opens the database it names.
    /// </summary>
    public static class DatabaseHelper
    {
        public static string GetConfigPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.txt");
        }

        /// <summary>
        /// config.txt holds one Key=Value a line. A relative XmlRootPath is taken from the
        /// program's folder. Throws when the file or one of its values is missing.
        /// </summary>
        public static ImporterConfig LoadConfig()
        {
            string configPath = GetConfigPath();
            if (!File.Exists(configPath))
                throw new FileNotFoundException($"config.txt was not found at {configPath}.", configPath);

            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(configPath))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                    values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }

            string Require(string key) =>
                values.TryGetValue(key, out string? value) && value.Length > 0
                    ? value
                    : throw new InvalidDataException($"config.txt has no value for {key}.");

            return new ImporterConfig
            {
                ConfigPath = configPath,
                XmlRootPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Require("XmlRootPath")),
                ConnectionString = Require("ConnectionString")
            };
        }

        public static bool TestConnection(out string message)
        {
            try
            {
                using var connection = new SqlConnection(LoadConfig().ConnectionString);
                connection.Open();
                message = $"Connected to {connection.DataSource}, database {connection.Database}.";
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }
    }
}
