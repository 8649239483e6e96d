using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers
{
    public class BuffImporter
    {
        /// <summary>
        /// The field initializer is overwritten by the constructor, so this value never reaches the
        /// connection.
        /// </summary>
        private readonly string _connectionString = "Buff.xml";

        /// <summary>
        /// Import takes its path as a parameter, which hides this field inside that method.
        /// </summary>
        private string xmlPath = @"XML\Buff.xml";

        public BuffImporter(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void Import(string xmlPath)
        {
            if (!File.Exists(xmlPath))
                throw new FileNotFoundException("Buff.xml not found");

            var doc = XDocument.Load(xmlPath);

            using var con = new SqlConnection(_connectionString);
            con.Open();
            using var transaction = con.BeginTransaction();

            // Descendants matches Buff elements at any depth, not only direct children of the
            // root.
            foreach (var mob in doc.Descendants("Buff"))
            {
                var cmd = new SqlCommand(@"
INSERT INTO Buff
(BuffId, Name, DigimonSkillCode, SkillCode, MinLevel, ConditionLevel, Class, Type, LifeType, TimeType)
VALUES
(@BuffId, @Name, @DigimonSkillCode, @SkillCode, @MinLevel, @ConditionLevel, @Class, @Type, @LifeType, @TimeType)", con, transaction);

                // The explicit casts throw if an element is missing or not an integer, and the
                // transaction, left uncommitted, then discards the rows already inserted.
                cmd.Parameters.AddWithValue("@BuffId", (int)mob.Element("s_dwID"));
                // A missing Name element becomes an empty string rather than failing the row.
                cmd.Parameters.AddWithValue("@Name", (string)mob.Element("s_szName") ?? "");
                cmd.Parameters.AddWithValue("@DigimonSkillCode", (int)mob.Element("s_dwDigimonSkillCode"));
                cmd.Parameters.AddWithValue("@SkillCode", (int)mob.Element("s_dwSkillCode"));
                cmd.Parameters.AddWithValue("@MinLevel", (int)mob.Element("s_nMinLv"));
                cmd.Parameters.AddWithValue("@ConditionLevel", (int)mob.Element("s_nConditionLv"));
                cmd.Parameters.AddWithValue("@Class", (int)mob.Element("s_nBuffClass"));
                cmd.Parameters.AddWithValue("@Type", (int)mob.Element("s_nBuffType"));
                cmd.Parameters.AddWithValue("@LifeType", (int)mob.Element("s_nBuffLifeType"));
                cmd.Parameters.AddWithValue("@TimeType", (int)mob.Element("s_nBuffTimeType"));

                cmd.ExecuteNonQuery();
            }

            transaction.Commit();

        }
    }
}
