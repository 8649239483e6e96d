/*
 * Reads a DigimonList XML file into one record per row, then either only counts the records or
 * replaces the whole [Asset].[DigimonBaseInfo] table with them. LoadRecords parses each <Digimon>
 * element through the Read* helpers. Those helpers throw with a message naming the row when a
 * required field is bad, and they set optional fields to 0. ImportReplace does all of its work in
 * one SQL transaction: it stores the imported Type values in a session temp table, deletes rows in
 * three other tables whose types the file lacks, empties the base-info table, inserts the records
 * with explicit Ids 1..N and reseeds the identity. Any failure rolls all of it back and rethrows.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using System.Globalization;
using System.Xml.Linq;

namespace XmlTool.Importers;

public static class DigimonBaseInfoImporter
{
    /// <summary>
    /// Runs the full parse, so any field error the import would raise shows up here without opening
    /// a database connection; a file with no &lt;Digimon&gt; rows gives RecordCount 0 instead of an
    /// error.
    /// </summary>
    public static DigimonBaseInfoImportSummary ValidateXml(string xmlPath)
    {
        var records = LoadRecords(xmlPath);
        return new DigimonBaseInfoImportSummary
        {
            RecordCount = records.Count
        };
    }

    public static DigimonBaseInfoImportSummary ImportReplace(string connectionString, string xmlPath)
    {
        var records = LoadRecords(xmlPath);
        // Checked before any connection opens: with an empty temp table, each NOT EXISTS cleanup
        // below would match, and so delete, every referencing row.
        if (records.Count == 0)
        {
            throw new InvalidOperationException("DigimonList.xml does not contain any Digimon records.");
        }

        using var connection = new SqlConnection(connectionString);
        connection.Open();
        // Every delete and insert below shares this transaction, so a rollback returns all four
        // tables to their prior state.
        using var transaction = connection.BeginTransaction();

        try
        {
            // Counted before anything is deleted, so DeletedCount is the number of base-info rows
            // being replaced.
            var deleted = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[DigimonBaseInfo];");

            CreateImportedTypesTempTable(connection, transaction, records);

            // Encyclopedia evolutions whose DigimonBaseType is not among the imported types are
            // removed; if the file has no row with Type 5, every such row for 5 goes.
            var deletedInvalidEncyclopediaEvolutions = ExecuteNonQuery(connection, transaction, @"
DELETE encyclopediaEvolution
FROM [Character].[EncyclopediaEvolutions] AS encyclopediaEvolution
WHERE NOT EXISTS
(
    SELECT 1
    FROM #ImportedDigimonTypes AS importedType
    WHERE importedType.[Type] = encyclopediaEvolution.[DigimonBaseType]
);");

            var deletedInvalidEvolutions = ExecuteNonQuery(connection, transaction, @"
DELETE evolution
FROM [Digimon].[Evolution] AS evolution
WHERE NOT EXISTS
(
    SELECT 1
    FROM #ImportedDigimonTypes AS importedType
    WHERE importedType.[Type] = evolution.[Type]
);");

            // A Digimon row is removed when either its BaseType or its CurrentType is missing from
            // the imported set, even if the other one is present.
            var deletedInvalidDigimon = ExecuteNonQuery(connection, transaction, @"
DELETE digimon
FROM [Digimon].[Digimon] AS digimon
WHERE NOT EXISTS
(
    SELECT 1
    FROM #ImportedDigimonTypes AS importedType
    WHERE importedType.[Type] = digimon.[BaseType]
)
OR NOT EXISTS
(
    SELECT 1
    FROM #ImportedDigimonTypes AS importedType
    WHERE importedType.[Type] = digimon.[CurrentType]
);");

            // The table is emptied only after the three cleanups, which need nothing from it
            // because they compare against the temp table.
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[DigimonBaseInfo];");
            // SQL Server allows IDENTITY_INSERT ON for only one table per session, which is why it
            // is switched OFF again after the loop and on failure.
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[DigimonBaseInfo] ON;");

            const string insertSql = @"
INSERT INTO [Asset].[DigimonBaseInfo]
([Id], [Type], [Model], [Name], [Level], [ScaleType], [Attribute], [Element], [Family1], [Family2], [Family3],
 [ASValue], [ARValue], [ATValue], [BLValue], [CTValue], [DEValue], [DSValue], [EVValue], [HPValue], [HTValue], [MSValue], [WSValue], [EvolutionType])
VALUES
(@Id, @Type, @Model, @Name, @Level, @ScaleType, @Attribute, @Element, @Family1, @Family2, @Family3,
 @ASValue, @ARValue, @ATValue, @BLValue, @CTValue, @DEValue, @DSValue, @EVValue, @HPValue, @HTValue, @MSValue, @WSValue, @EvolutionType);";

            // The command and its 24 parameters are built once and reused; each pass of the loop
            // only overwrites the values.
            using var command = new SqlCommand(insertSql, connection, transaction);
            AddParameter(command, "@Id");
            AddParameter(command, "@Type");
            AddParameter(command, "@Model");
            AddParameter(command, "@Name");
            AddParameter(command, "@Level");
            AddParameter(command, "@ScaleType");
            AddParameter(command, "@Attribute");
            AddParameter(command, "@Element");
            AddParameter(command, "@Family1");
            AddParameter(command, "@Family2");
            AddParameter(command, "@Family3");
            AddParameter(command, "@ASValue");
            AddParameter(command, "@ARValue");
            AddParameter(command, "@ATValue");
            AddParameter(command, "@BLValue");
            AddParameter(command, "@CTValue");
            AddParameter(command, "@DEValue");
            AddParameter(command, "@DSValue");
            AddParameter(command, "@EVValue");
            AddParameter(command, "@HPValue");
            AddParameter(command, "@HTValue");
            AddParameter(command, "@MSValue");
            AddParameter(command, "@WSValue");
            AddParameter(command, "@EvolutionType");

            // Ids are renumbered 1..N in file order, whatever Ids the old rows had, so the third
            // <Digimon> element always gets Id 3.
            var id = 1;
            foreach (var record in records)
            {
                command.Parameters["@Id"].Value = id++;
                command.Parameters["@Type"].Value = record.Type;
                command.Parameters["@Model"].Value = record.Model;
                command.Parameters["@Name"].Value = record.Name;
                command.Parameters["@Level"].Value = record.Level;
                command.Parameters["@ScaleType"].Value = record.ScaleType;
                command.Parameters["@Attribute"].Value = record.Attribute;
                command.Parameters["@Element"].Value = record.Element;
                command.Parameters["@Family1"].Value = record.Family1;
                command.Parameters["@Family2"].Value = record.Family2;
                command.Parameters["@Family3"].Value = record.Family3;
                command.Parameters["@ASValue"].Value = record.ASValue;
                command.Parameters["@ARValue"].Value = record.ARValue;
                command.Parameters["@ATValue"].Value = record.ATValue;
                command.Parameters["@BLValue"].Value = record.BLValue;
                command.Parameters["@CTValue"].Value = record.CTValue;
                command.Parameters["@DEValue"].Value = record.DEValue;
                command.Parameters["@DSValue"].Value = record.DSValue;
                command.Parameters["@EVValue"].Value = record.EVValue;
                command.Parameters["@HPValue"].Value = record.HPValue;
                command.Parameters["@HTValue"].Value = record.HTValue;
                command.Parameters["@MSValue"].Value = record.MSValue;
                command.Parameters["@WSValue"].Value = record.WSValue;
                command.Parameters["@EvolutionType"].Value = record.EvolutionType;
                command.ExecuteNonQuery();
            }

            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[DigimonBaseInfo] OFF;");
            // Reseeding to N makes the next generated identity follow the explicit Ids; with an
            // increment of 1 and 910 records, the next is 911.
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[DigimonBaseInfo]', RESEED, {records.Count});");

            transaction.Commit();
            // DeletedCount and InsertedCount can differ: replacing 900 old rows with 910 parsed
            // rows reports 900 and 910.
            return new DigimonBaseInfoImportSummary
            {
                RecordCount = records.Count,
                DeletedCount = deleted,
                InsertedCount = records.Count,
                DeletedInvalidDigimonCount = deletedInvalidDigimon,
                DeletedInvalidEvolutionCount = deletedInvalidEvolutions,
                DeletedInvalidEncyclopediaEvolutionCount = deletedInvalidEncyclopediaEvolutions
            };
        }
        catch
        {
            // IDENTITY_INSERT is a session setting, not data that Rollback undoes, so it is
            // switched off first; that attempt cannot throw, so the original exception still
            // propagates.
            TryDisableIdentityInsert(connection, transaction);
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Any error here, such as a connection that has already failed, is swallowed so that the
    /// caller's rollback and rethrow still run.
    /// </summary>
    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction)
    {
        try
        {
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[DigimonBaseInfo] OFF;");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Used only for COUNT(*), whose boxed int result Convert unwraps.
    /// </summary>
    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        var result = command.ExecuteScalar();
        return Convert.ToInt32(result, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the affected-row count, which the cleanup deletes pass to the summary; for SET and
    /// DBCC statements the caller ignores it.
    /// </summary>
    private static int ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        return command.ExecuteNonQuery();
    }

    /// <summary>
    /// A single-# temp table belongs to this connection's session, so other connections can't see
    /// it and it is dropped when the connection closes.
    /// </summary>
    private static void CreateImportedTypesTempTable(
        SqlConnection connection,
        SqlTransaction transaction,
        IReadOnlyList<DigimonBaseInfoRecord> records)
    {
        // The primary key rejects duplicate types, which is why the values inserted below are
        // deduplicated first.
        ExecuteNonQuery(connection, transaction, "CREATE TABLE #ImportedDigimonTypes ([Type] int NOT NULL PRIMARY KEY);");

        using var command = new SqlCommand(
            "INSERT INTO #ImportedDigimonTypes ([Type]) VALUES (@Type);",
            connection,
            transaction);
        AddParameter(command, "@Type");

        // Distinct keeps two rows with Type 7 from inserting 7 twice, which would violate the
        // primary key and abort the import.
        foreach (var type in records.Select(record => record.Type).Distinct())
        {
            command.Parameters["@Type"].Value = type;
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Starts each parameter as DBNull; its SQL type is inferred once the loop assigns a real
    /// value.
    /// </summary>
    private static void AddParameter(SqlCommand command, string name)
    {
        command.Parameters.Add(new SqlParameter(name, DBNull.Value));
    }

    /// <summary>
    /// Only direct &lt;Digimon&gt; children of the root become records, and other children are
    /// ignored; rowIndex counts from 1 for error messages.
    /// </summary>
    private static List<DigimonBaseInfoRecord> LoadRecords(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("DigimonList.xml not found.", xmlPath);
        }

        var doc = XDocument.Load(xmlPath);
        var root = doc.Root;
        if (root == null || root.Name.LocalName != "DigimonList")
        {
            throw new InvalidOperationException("DigimonList.xml root node must be <DigimonList>.");
        }

        var list = new List<DigimonBaseInfoRecord>();
        var rowIndex = 0;
        foreach (var row in root.Elements("Digimon"))
        {
            rowIndex++;
            var context = BuildRecordContext(row, rowIndex);
            // Initializer order sets the order of checks, so a row without Species fails on that
            // field first. Element and the Family fields are optional, BLValue has no XML source
            // and is always 0, and WSValue comes from rounding WakkLen.
            list.Add(new DigimonBaseInfoRecord
            {
                Type = ReadRequiredInt(row, "Species", context),
                Model = ReadRequiredInt(row, "Model", context),
                Name = ReadNameWithFallback(row, context, maxLength: 50),
                Level = ReadRequiredInt(row, "BaseLevel", context),
                ScaleType = ReadRequiredInt(row, "DigimonType", context),
                Attribute = ReadRequiredInt(row, "AttributeType", context),
                Element = ReadOptionalInt(row, "NatureType"),
                Family1 = ReadOptionalInt(row, "Family1"),
                Family2 = ReadOptionalInt(row, "Family2"),
                Family3 = ReadOptionalInt(row, "Family3"),
                ASValue = ReadRequiredUnsignedWordInt(row, "s_nBaseStat_AS", context),
                ARValue = ReadRequiredUnsignedWordInt(row, "s_nBaseStat_AR", context),
                ATValue = ReadRequiredUnsignedWordInt(row, "s_nBaseStat_AT", context),
                BLValue = 0,
                CTValue = ReadRequiredUnsignedWordInt(row, "s_nBaseStat_CR", context),
                DEValue = ReadRequiredUnsignedWordInt(row, "s_nBaseStat_DE", context),
                DSValue = ReadRequiredUnsignedWordInt(row, "s_nBaseStat_DS", context),
                EVValue = ReadRequiredUnsignedWordInt(row, "s_nBaseStat_EV", context),
                HPValue = ReadRequiredUnsignedWordInt(row, "s_nBaseStat_HP", context),
                HTValue = ReadRequiredUnsignedWordInt(row, "s_nBaseStat_HT", context),
                MSValue = ReadRequiredUnsignedWordInt(row, "s_nBaseStat_MS", context),
                WSValue = ReadRequiredRoundedInt(row, "WakkLen", context),
                EvolutionType = ReadRequiredInt(row, "EvolutionType", context)
            });
        }

        return list;
    }

    /// <summary>
    /// Builds the prefix for every error about this row; row 3 with Species "12" and no Model gives
    /// "Digimon row 3 (Species=12, Model=?)".
    /// </summary>
    private static string BuildRecordContext(XElement digimonElement, int rowIndex)
    {
        var species = digimonElement.Element("Species")?.Value?.Trim();
        var model = digimonElement.Element("Model")?.Value?.Trim();
        var speciesText = string.IsNullOrWhiteSpace(species) ? "?" : species;
        var modelText = string.IsNullOrWhiteSpace(model) ? "?" : model;
        return $"Digimon row {rowIndex} (Species={speciesText}, Model={modelText})";
    }

    /// <summary>
    /// NumberStyles.Integer allows whitespace around the number and a leading sign, but no decimals
    /// or separators: " -4 " parses, while "4.0" or an empty element throws.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var text = parent.Element(elementName);
        if (text == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        if (!int.TryParse(text.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{text.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Accepts decimals, exponents and thousands separators in invariant culture, and rounds half
    /// away from zero: "2.5" gives 3, "-2.5" gives -3 and "1,234.4" gives 1234. Convert throws
    /// OverflowException when the rounded value is outside int range.
    /// </summary>
    private static int ReadRequiredRoundedInt(XElement parent, string elementName, string recordContext)
    {
        var text = parent.Element(elementName);
        if (text == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        if (!double.TryParse(
            text.Value,
            NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign,
            CultureInfo.InvariantCulture,
            out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid numeric value in '{elementName}': '{text.Value}'.");
        }

        var rounded = Math.Round(value, MidpointRounding.AwayFromZero);
        return Convert.ToInt32(rounded, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The result is always in 0..65535. Values from -32768 to -1 are read as a signed 16-bit
    /// pattern and returned unsigned, so -1 becomes 65535 and -32768 becomes 32768. Anything below
    /// -32768 or above 65535 throws.
    /// </summary>
    private static int ReadRequiredUnsignedWordInt(XElement parent, string elementName, string recordContext)
    {
        var value = ReadRequiredInt(parent, elementName, recordContext);
        if (value < 0)
        {
            if (value >= short.MinValue)
            {
                return unchecked((ushort)(short)value);
            }

            throw new InvalidOperationException($"{recordContext} field '{elementName}' has invalid negative value '{value}'.");
        }

        if (value > ushort.MaxValue)
        {
            throw new InvalidOperationException($"{recordContext} field '{elementName}' exceeds ushort range: '{value}'.");
        }

        return value;
    }

    /// <summary>
    /// Never throws: a missing element, blank text or text that won't parse all give 0, so "abc"
    /// and "" both store 0.
    /// </summary>
    private static int ReadOptionalInt(XElement parent, string elementName)
    {
        var text = parent.Element(elementName);
        if (text == null || string.IsNullOrWhiteSpace(text.Value))
        {
            return 0;
        }

        return int.TryParse(text.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
            ? value
            : 0;
    }

    /// <summary>
    /// The Name element must exist but may be empty. A trimmed empty name becomes "Digimon_" plus
    /// the trimmed Species text, for example "Digimon_12". The length limit is checked after that
    /// substitution, so with maxLength 50 a 51-character name throws.
    /// </summary>
    private static string ReadNameWithFallback(XElement parent, string recordContext, int maxLength)
    {
        var nameElement = parent.Element("Name");
        var speciesText = parent.Element("Species")?.Value?.Trim() ?? "Unknown";
        if (nameElement == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field 'Name'.");
        }

        var name = nameElement.Value.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            name = "Digimon_" + speciesText;
        }

        if (name.Length > maxLength)
        {
            throw new InvalidOperationException($"{recordContext} field 'Name' exceeds {maxLength} characters.");
        }

        return name;
    }

    /// <summary>
    /// One parsed row, set only during initialization; each property maps to the insert parameter
    /// of the same name, while Id is assigned in the insert loop instead.
    /// </summary>
    private sealed class DigimonBaseInfoRecord
    {
        public int Type { get; init; }
        public int Model { get; init; }
        public string Name { get; init; } = string.Empty;
        public int Level { get; init; }
        public int ScaleType { get; init; }
        public int Attribute { get; init; }
        public int Element { get; init; }
        public int Family1 { get; init; }
        public int Family2 { get; init; }
        public int Family3 { get; init; }
        public int ASValue { get; init; }
        public int ARValue { get; init; }
        public int ATValue { get; init; }
        public int BLValue { get; init; }
        public int CTValue { get; init; }
        public int DEValue { get; init; }
        public int DSValue { get; init; }
        public int EVValue { get; init; }
        public int HPValue { get; init; }
        public int HTValue { get; init; }
        public int MSValue { get; init; }
        public int WSValue { get; init; }
        public int EvolutionType { get; init; }
    }
}
