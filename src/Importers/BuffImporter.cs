/*
 * Inserts every Buff element found in an XML file into the Buff table, one command per element,
 * all in one transaction that is committed only after the last insert. It does not delete existing
 * rows, check the root element or supply Id values.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers
{
    public class BuffImporter
    {
        private readonly string _connectionString;

        public BuffImporter(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void Import(string xmlPath)
        {
            // Checked before loading the document; the exception carries no file path.
            if (!File.Exists(xmlPath))
                throw new FileNotFoundException("Buff.xml not found");

            var doc = XDocument.Load(xmlPath);

            using var con = new SqlConnection(_connectionString);
            con.Open();
            using var transaction = con.BeginTransaction();

            // Descendants matches Buff elements at any depth, not only children of the root.
            foreach (var buff in doc.Descendants("Buff"))
            {
                var cmd = new SqlCommand(@"
INSERT INTO Buff
(BuffId, Name, DigimonSkillCode, SkillCode, MinLevel, ConditionLevel, Class, Type, LifeType, TimeType)
VALUES
(@BuffId, @Name, @DigimonSkillCode, @SkillCode, @MinLevel, @ConditionLevel, @Class, @Type, @LifeType, @TimeType)", con, transaction);

                // The explicit casts throw if an element is missing or not an integer, and the
                // transaction, left uncommitted, then discards the rows already inserted.
                cmd.Parameters.AddWithValue("@BuffId", (int)buff.Element("s_dwID"));
                // A missing s_szName is sent as an empty string, without trimming or a length
                // limit.
                cmd.Parameters.AddWithValue("@Name", (string)buff.Element("s_szName") ?? "");
                cmd.Parameters.AddWithValue("@DigimonSkillCode", (int)buff.Element("s_dwDigimonSkillCode"));
                cmd.Parameters.AddWithValue("@SkillCode", (int)buff.Element("s_dwSkillCode"));
                cmd.Parameters.AddWithValue("@MinLevel", (int)buff.Element("s_nMinLv"));
                cmd.Parameters.AddWithValue("@ConditionLevel", (int)buff.Element("s_nConditionLv"));
                // s_nBuffClass is sent as an int here.
                cmd.Parameters.AddWithValue("@Class", (int)buff.Element("s_nBuffClass"));
                cmd.Parameters.AddWithValue("@Type", (int)buff.Element("s_nBuffType"));
                cmd.Parameters.AddWithValue("@LifeType", (int)buff.Element("s_nBuffLifeType"));
                cmd.Parameters.AddWithValue("@TimeType", (int)buff.Element("s_nBuffTimeType"));

                cmd.ExecuteNonQuery();
            }

            // Reached only if every insert succeeded, so the file is imported entirely or not at
            // all.
            transaction.Commit();

        }
    }
}
