/*
 * Reads monster and monster-skill XML files into typed records, then either just counts them or
 * replaces the contents of the three Asset monster tables with them. Both public methods parse
 * through the same two loaders. The loaders use the Read helpers to turn child elements into
 * numbers: optional fields get defaults or are clamped, and bad required fields throw with a row
 * description. ImportReplace does all its work on one connection inside one transaction: count the
 * old rows, delete child tables before parents, insert monsters with explicit ids, insert one row
 * per skill into each skill table, reseed identities, then commit. Any exception rolls the whole
 * replacement back and is rethrown.
 */
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public static class MonsterPackageImporter
{
    /// <summary>
    /// Parses both files exactly as an import would and reports only how many records each holds.
    /// It never opens a database connection. Any missing file, malformed XML or bad required field
    /// surfaces as the same exception ImportReplace would throw. An empty Monster list is accepted
    /// here, although ImportReplace rejects it.
    /// </summary>
    public static MonsterPackageImportSummary ValidateXml(string monsterXmlPath, string monsterSkillXmlPath)
    {
        var monsters = LoadMonsterBaseInfoRecords(monsterXmlPath);
        var skills = LoadMonsterSkillRecords(monsterSkillXmlPath);

        return new MonsterPackageImportSummary
        {
            MonsterRecordCount = monsters.Count,
            MonsterSkillRecordCount = skills.Count,
        };
    }

    /// <summary>
    /// Replaces all rows in MonsterBaseInfo, MonsterSkill and MonsterSkillInfo with the parsed XML
    /// in a single transaction, so the tables either hold the new data or keep the old rows. Both
    /// files are fully parsed before the connection opens, so a parse error never touches the
    /// database.
    /// </summary>
    public static MonsterPackageImportSummary ImportReplace(string connectionString, string monsterXmlPath, string monsterSkillXmlPath)
    {
        var monsters = LoadMonsterBaseInfoRecords(monsterXmlPath);
        var skills = LoadMonsterSkillRecords(monsterSkillXmlPath);

        // This check also protects the later monsters.Max call, because Max over an empty sequence
        // of ints throws. Skills may be empty; the skill loops then do nothing and the skill seeds
        // become 0.
        if (monsters.Count == 0)
        {
            throw new InvalidOperationException("Monster.xml does not contain any Monster records.");
        }

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        using var transaction = connection.BeginTransaction();
        try
        {
            // The counts are read inside the transaction, before the deletes, so they are exactly
            // the rows the deletes remove and are reported as the deleted counts.
            var deletedMonsterCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[MonsterBaseInfo];");
            var deletedSkillCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[MonsterSkill];");
            var deletedSkillInfoCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[MonsterSkillInfo];");

            // Child tables first.
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[MonsterSkillInfo];");
            // MonsterSkill is cleared after MonsterSkillInfo and before MonsterBaseInfo, keeping
            // the child-before-parent order of the comment above.
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[MonsterSkill];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[MonsterBaseInfo];");

            // Restore Id/SkillId explicitly from XML to keep references deterministic.
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[MonsterBaseInfo] ON;");

            // The insert command is built once with placeholder parameters and reused for every
            // monster. Only the parameter values change between executions.
            using var insertMonsterCommand = new SqlCommand(@"
INSERT INTO [Asset].[MonsterBaseInfo]
([Id], [Type], [Model], [Name], [Level], [ViewRange], [HuntRange], [ReactionType], [Attribute], [Element], [Family1], [Family2], [Family3],
 [ASValue], [ARValue], [ATValue], [BLValue], [CTValue], [DEValue], [DSValue], [EVValue], [HPValue], [HTValue], [MSValue], [WSValue], [Class])
VALUES
(@Id, @Type, @Model, @Name, @Level, @ViewRange, @HuntRange, @ReactionType, @Attribute, @Element, @Family1, @Family2, @Family3,
 @ASValue, @ARValue, @ATValue, @BLValue, @CTValue, @DEValue, @DSValue, @EVValue, @HPValue, @HTValue, @MSValue, @WSValue, @Class);",
                connection,
                transaction);
            // Parameter names must match the @names in the SQL text above and the keys used in the
            // loop below. A typo in either place fails at execution time, not at compile time.
            AddParameter(insertMonsterCommand, "@Id");
            AddParameter(insertMonsterCommand, "@Type");
            AddParameter(insertMonsterCommand, "@Model");
            AddParameter(insertMonsterCommand, "@Name");
            AddParameter(insertMonsterCommand, "@Level");
            AddParameter(insertMonsterCommand, "@ViewRange");
            AddParameter(insertMonsterCommand, "@HuntRange");
            AddParameter(insertMonsterCommand, "@ReactionType");
            AddParameter(insertMonsterCommand, "@Attribute");
            AddParameter(insertMonsterCommand, "@Element");
            AddParameter(insertMonsterCommand, "@Family1");
            AddParameter(insertMonsterCommand, "@Family2");
            AddParameter(insertMonsterCommand, "@Family3");
            AddParameter(insertMonsterCommand, "@ASValue");
            AddParameter(insertMonsterCommand, "@ARValue");
            AddParameter(insertMonsterCommand, "@ATValue");
            AddParameter(insertMonsterCommand, "@BLValue");
            AddParameter(insertMonsterCommand, "@CTValue");
            AddParameter(insertMonsterCommand, "@DEValue");
            AddParameter(insertMonsterCommand, "@DSValue");
            AddParameter(insertMonsterCommand, "@EVValue");
            AddParameter(insertMonsterCommand, "@HPValue");
            AddParameter(insertMonsterCommand, "@HTValue");
            AddParameter(insertMonsterCommand, "@MSValue");
            AddParameter(insertMonsterCommand, "@WSValue");
            AddParameter(insertMonsterCommand, "@Class");

            // Each monster is inserted with its own statement, in XML order. If any insert fails,
            // control jumps to the catch block and the earlier deletes are rolled back too.
            foreach (var monster in monsters)
            {
                // Id and Type carry the same MonsterID value, because the loader sets both from
                // it.
                insertMonsterCommand.Parameters["@Id"].Value = monster.Id;
                insertMonsterCommand.Parameters["@Type"].Value = monster.Type;
                insertMonsterCommand.Parameters["@Model"].Value = monster.Model;
                insertMonsterCommand.Parameters["@Name"].Value = monster.Name;
                insertMonsterCommand.Parameters["@Level"].Value = monster.Level;
                insertMonsterCommand.Parameters["@ViewRange"].Value = monster.ViewRange;
                insertMonsterCommand.Parameters["@HuntRange"].Value = monster.HuntRange;
                insertMonsterCommand.Parameters["@ReactionType"].Value = monster.ReactionType;
                insertMonsterCommand.Parameters["@Attribute"].Value = monster.Attribute;
                insertMonsterCommand.Parameters["@Element"].Value = monster.Element;
                insertMonsterCommand.Parameters["@Family1"].Value = monster.Family1;
                insertMonsterCommand.Parameters["@Family2"].Value = monster.Family2;
                insertMonsterCommand.Parameters["@Family3"].Value = monster.Family3;
                insertMonsterCommand.Parameters["@ASValue"].Value = monster.ASValue;
                insertMonsterCommand.Parameters["@ARValue"].Value = monster.ARValue;
                insertMonsterCommand.Parameters["@ATValue"].Value = monster.ATValue;
                insertMonsterCommand.Parameters["@BLValue"].Value = monster.BLValue;
                insertMonsterCommand.Parameters["@CTValue"].Value = monster.CTValue;
                insertMonsterCommand.Parameters["@DEValue"].Value = monster.DEValue;
                insertMonsterCommand.Parameters["@DSValue"].Value = monster.DSValue;
                insertMonsterCommand.Parameters["@EVValue"].Value = monster.EVValue;
                insertMonsterCommand.Parameters["@HPValue"].Value = monster.HPValue;
                insertMonsterCommand.Parameters["@HTValue"].Value = monster.HTValue;
                insertMonsterCommand.Parameters["@MSValue"].Value = monster.MSValue;
                insertMonsterCommand.Parameters["@WSValue"].Value = monster.WSValue;
                insertMonsterCommand.Parameters["@Class"].Value = monster.Class;
                insertMonsterCommand.ExecuteNonQuery();
            }

            // SQL Server allows IDENTITY_INSERT to be ON for only one table per session. It is
            // therefore switched off as soon as the explicit-id inserts are done, before the skill
            // tables are written.
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[MonsterBaseInfo] OFF;");
            // Resetting the identity counter before the inserts makes the generated MonsterSkill
            // ids restart from the reseeded base instead of continuing from the deleted rows.
            ExecuteNonQuery(connection, transaction, "DBCC CHECKIDENT(N'[Asset].[MonsterSkill]', RESEED, 0);");

            // MonsterSkill gets no explicit id column, so its identity values come from the
            // counter reseeded just above.
            using var insertSkillCommand = new SqlCommand(@"
INSERT INTO [Asset].[MonsterSkill]
([Type], [SkillId])
VALUES
(@Type, @SkillId);",
                connection,
                transaction);
            AddParameter(insertSkillCommand, "@Type");
            AddParameter(insertSkillCommand, "@SkillId");

            // Same reset for MonsterSkillInfo, so its generated ids run in step with
            // MonsterSkill's, one row each per skill.
            ExecuteNonQuery(connection, transaction, "DBCC CHECKIDENT(N'[Asset].[MonsterSkillInfo]', RESEED, 0);");

            using var insertSkillInfoCommand = new SqlCommand(@"
INSERT INTO [Asset].[MonsterSkillInfo]
([SkillId], [MinValue], [MaxValue], [CastingTime], [Cooldown], [TargetCount], [TargetMin], [TargetMax], [UseTerms], [RangeId], [AnimationDelay], [ActiveType], [SkillType], [NoticeTime], [Type])
VALUES
(@SkillId, @MinValue, @MaxValue, @CastingTime, @Cooldown, @TargetCount, @TargetMin, @TargetMax, @UseTerms, @RangeId, @AnimationDelay, @ActiveType, @SkillType, @NoticeTime, @Type);",
                connection,
                transaction);
            AddParameter(insertSkillInfoCommand, "@SkillId");
            AddParameter(insertSkillInfoCommand, "@MinValue");
            AddParameter(insertSkillInfoCommand, "@MaxValue");
            AddParameter(insertSkillInfoCommand, "@CastingTime");
            AddParameter(insertSkillInfoCommand, "@Cooldown");
            AddParameter(insertSkillInfoCommand, "@TargetCount");
            AddParameter(insertSkillInfoCommand, "@TargetMin");
            AddParameter(insertSkillInfoCommand, "@TargetMax");
            AddParameter(insertSkillInfoCommand, "@UseTerms");
            AddParameter(insertSkillInfoCommand, "@RangeId");
            AddParameter(insertSkillInfoCommand, "@AnimationDelay");
            AddParameter(insertSkillInfoCommand, "@ActiveType");
            AddParameter(insertSkillInfoCommand, "@SkillType");
            AddParameter(insertSkillInfoCommand, "@NoticeTime");
            AddParameter(insertSkillInfoCommand, "@Type");

            // Each skill record produces exactly one MonsterSkill row and one MonsterSkillInfo
            // row, in XML order. That is why both inserted counts equal skills.Count. SkillId and
            // Type are written to both tables from the same record.
            foreach (var skill in skills)
            {
                insertSkillCommand.Parameters["@Type"].Value = skill.Type;
                insertSkillCommand.Parameters["@SkillId"].Value = skill.SkillId;
                insertSkillCommand.ExecuteNonQuery();

                insertSkillInfoCommand.Parameters["@SkillId"].Value = skill.SkillId;
                insertSkillInfoCommand.Parameters["@MinValue"].Value = skill.MinValue;
                insertSkillInfoCommand.Parameters["@MaxValue"].Value = skill.MaxValue;
                insertSkillInfoCommand.Parameters["@CastingTime"].Value = skill.CastingTime;
                insertSkillInfoCommand.Parameters["@Cooldown"].Value = skill.Cooldown;
                insertSkillInfoCommand.Parameters["@TargetCount"].Value = skill.TargetCount;
                insertSkillInfoCommand.Parameters["@TargetMin"].Value = skill.TargetMin;
                insertSkillInfoCommand.Parameters["@TargetMax"].Value = skill.TargetMax;
                insertSkillInfoCommand.Parameters["@UseTerms"].Value = skill.UseTerms;
                insertSkillInfoCommand.Parameters["@RangeId"].Value = skill.RangeId;
                insertSkillInfoCommand.Parameters["@AnimationDelay"].Value = skill.AnimationDelay;
                insertSkillInfoCommand.Parameters["@ActiveType"].Value = skill.ActiveType;
                insertSkillInfoCommand.Parameters["@SkillType"].Value = skill.SkillType;
                insertSkillInfoCommand.Parameters["@NoticeTime"].Value = skill.NoticeTime;
                insertSkillInfoCommand.Parameters["@Type"].Value = skill.Type;
                insertSkillInfoCommand.ExecuteNonQuery();
            }

            // The skill seeds are set to the row counts, so the next generated value is count + 1.
            // MonsterBaseInfo's Ids come from the XML, so its seed follows the highest Id instead;
            // with Ids up to 1002 the next identity is 1003.
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[MonsterBaseInfo]', RESEED, {monsters.Max(x => x.Id)});");
            // With three skills, both skill tables hold three rows after the loop and are reseeded
            // to 3 here. With no skills the seed is 0.
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[MonsterSkill]', RESEED, {skills.Count});");
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[MonsterSkillInfo]', RESEED, {skills.Count});");

            // Nothing becomes visible to other sessions until this commit. The summary is built
            // only after the commit succeeds.
            transaction.Commit();

            // Inserted counts come from the list sizes, not from rows-affected results, because
            // every record ran exactly one insert per table.
            return new MonsterPackageImportSummary
            {
                MonsterRecordCount = monsters.Count,
                MonsterSkillRecordCount = skills.Count,
                DeletedMonsterBaseInfoCount = deletedMonsterCount,
                DeletedMonsterSkillCount = deletedSkillCount,
                DeletedMonsterSkillInfoCount = deletedSkillInfoCount,
                InsertedMonsterBaseInfoCount = monsters.Count,
                InsertedMonsterSkillCount = skills.Count,
                InsertedMonsterSkillInfoCount = skills.Count,
            };
        }
        catch
        {
            // IDENTITY_INSERT is switched off first because the failure may have happened while it
            // was still ON. Any error from that step is swallowed, so the rollback always runs and
            // the original exception is rethrown unchanged.
            TryDisableIdentityInsert(connection, transaction, "[Asset].[MonsterBaseInfo]");
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Best-effort cleanup for the catch path. It runs the SET statement on the same transaction
    /// and discards any exception it raises, so it never replaces the error being handled.
    /// </summary>
    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction, string tableName)
    {
        try
        {
            ExecuteNonQuery(connection, transaction, $"SET IDENTITY_INSERT {tableName} OFF;");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Runs a single-value query on the shared connection and transaction. It converts the first
    /// column of the first row with the invariant culture, which is enough for the COUNT(*) queries
    /// it is given.
    /// </summary>
    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        var result = command.ExecuteScalar();
        return Convert.ToInt32(result, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Every statement must carry the open transaction. SqlClient rejects commands on a connection
    /// with a pending local transaction when the command's Transaction is not set.
    /// </summary>
    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Each parameter starts as DBNull with no explicit SQL type. The type is inferred from
    /// whatever value the loops assign before each execution.
    /// </summary>
    private static void AddParameter(SqlCommand command, string name)
    {
        command.Parameters.Add(new SqlParameter(name, DBNull.Value));
    }

    /// <summary>
    /// Returns one record per direct Monster child of the root, in document order, and an empty
    /// list when there are none. A missing file, a wrong root name, malformed XML or an invalid
    /// required field stops the whole load with an exception.
    /// </summary>
    private static List<MonsterBaseInfoRecord> LoadMonsterBaseInfoRecords(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("Monster.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        // The root is compared by local name only, so any namespace on MonsterList is accepted.
        if (root is null || root.Name.LocalName != "MonsterList")
        {
            throw new InvalidOperationException("Monster.xml root node must be <MonsterList>.");
        }

        var records = new List<MonsterBaseInfoRecord>();
        var rowIndex = 0;
        foreach (var monsterElement in root.Elements("Monster"))
        {
            // rowIndex is 1-based and counts only Monster elements. The third Monster element is
            // reported as row 3 whatever other nodes sit between them.
            rowIndex++;
            var recordContext = BuildMonsterRecordContext(monsterElement, rowIndex);
            // MonsterID is read first because three fields depend on it: Id, Type and the fallback
            // name.
            var monsterId = ReadRequiredInt(monsterElement, "MonsterID", recordContext);
            // ReactionType is fixed at 1, and Attribute, Element, Family1–3 and BLValue are fixed
            // at 0. None of them is read from the XML.
            records.Add(new MonsterBaseInfoRecord
            {
                Id = monsterId,
                Type = monsterId,
                Model = ReadRequiredInt(monsterElement, "ModelID", recordContext),
                Name = ReadNameWithFallback(monsterElement, recordContext, monsterId, 50),
                Level = ReadRequiredTinyInt(monsterElement, "Level", recordContext),
                ViewRange = ReadOptionalInt(monsterElement, "Sight"),
                HuntRange = ReadOptionalInt(monsterElement, "HuntRange"),
                ReactionType = 1,
                Attribute = 0,
                Element = 0,
                Family1 = 0,
                Family2 = 0,
                Family3 = 0,
                ASValue = ReadOptionalInt(monsterElement, "AttackSpeed"),
                ARValue = ReadOptionalInt(monsterElement, "AttackRange"),
                ATValue = ReadOptionalInt(monsterElement, "AttackPower"),
                BLValue = 0,
                CTValue = ReadOptionalInt(monsterElement, "CriticalRate"),
                DEValue = ReadOptionalInt(monsterElement, "DefPower"),
                DSValue = ReadOptionalInt(monsterElement, "DS"),
                EVValue = ReadOptionalInt(monsterElement, "Evasion"),
                HPValue = ReadOptionalInt(monsterElement, "HP"),
                HTValue = ReadOptionalInt(monsterElement, "HitRate"),
                MSValue = ReadOptionalInt(monsterElement, "MoveSpeed"),
                WSValue = ReadOptionalInt(monsterElement, "WalkSpeed"),
                Class = ReadOptionalInt(monsterElement, "Class"),
            });
        }

        return records;
    }

    /// <summary>
    /// Mirrors the monster loader for Skill elements under a MonsterSkillList root. SkillIDX and
    /// MonsterID are required. Every other field is optional, except that AniDelay and NoticeTime
    /// throw on non-numeric text.
    /// </summary>
    private static List<MonsterSkillRecord> LoadMonsterSkillRecords(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("MonsterSkill.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root is null || root.Name.LocalName != "MonsterSkillList")
        {
            throw new InvalidOperationException("MonsterSkill.xml root node must be <MonsterSkillList>.");
        }

        var records = new List<MonsterSkillRecord>();
        var rowIndex = 0;
        foreach (var skillElement in root.Elements("Skill"))
        {
            rowIndex++;
            var recordContext = BuildMonsterSkillRecordContext(skillElement, rowIndex);
            // Optional integers default to 0. Byte fields are clamped, so a TargetCount of 300
            // becomes 255 and -2 becomes 0. Decimal fields are rounded to two places.
            records.Add(new MonsterSkillRecord
            {
                SkillId = ReadRequiredInt(skillElement, "SkillIDX", recordContext),
                Type = ReadRequiredInt(skillElement, "MonsterID", recordContext),
                MinValue = ReadOptionalInt(skillElement, "EffectMin"),
                MaxValue = ReadOptionalInt(skillElement, "EffectMax"),
                CastingTime = ReadOptionalInt(skillElement, "CastTime"),
                Cooldown = ReadOptionalInt(skillElement, "CoolTime"),
                TargetCount = ReadOptionalTinyInt(skillElement, "TargetCount"),
                TargetMin = ReadOptionalTinyInt(skillElement, "TargetMinCount"),
                TargetMax = ReadOptionalTinyInt(skillElement, "TargetMaxCount"),
                UseTerms = ReadOptionalTinyInt(skillElement, "UseTerms"),
                RangeId = ReadOptionalInt(skillElement, "RangeIdx"),
                AnimationDelay = ReadOptionalDecimal(skillElement, "AniDelay"),
                ActiveType = ReadOptionalTinyInt(skillElement, "ActiveType"),
                SkillType = ReadOptionalInt(skillElement, "SkillType"),
                NoticeTime = ReadOptionalDecimal(skillElement, "NoticeTime"),
            });
        }

        return records;
    }

    /// <summary>
    /// Builds the row description used in error messages, tolerating missing or blank ids. A row
    /// without ModelID yields, for example, "Monster row 4 (MonsterID=12, ModelID=?)".
    /// </summary>
    private static string BuildMonsterRecordContext(XElement monsterElement, int rowIndex)
    {
        var monsterId = monsterElement.Element("MonsterID")?.Value?.Trim();
        var modelId = monsterElement.Element("ModelID")?.Value?.Trim();
        var monsterIdText = string.IsNullOrWhiteSpace(monsterId) ? "?" : monsterId;
        var modelIdText = string.IsNullOrWhiteSpace(modelId) ? "?" : modelId;
        return $"Monster row {rowIndex} (MonsterID={monsterIdText}, ModelID={modelIdText})";
    }

    /// <summary>
    /// Same pattern for skills. A fifth Skill row with only SkillIDX 7 yields "MonsterSkill row 5
    /// (SkillIDX=7, MonsterID=?)".
    /// </summary>
    private static string BuildMonsterSkillRecordContext(XElement skillElement, int rowIndex)
    {
        var skillId = skillElement.Element("SkillIDX")?.Value?.Trim();
        var monsterId = skillElement.Element("MonsterID")?.Value?.Trim();
        var skillIdText = string.IsNullOrWhiteSpace(skillId) ? "?" : skillId;
        var monsterIdText = string.IsNullOrWhiteSpace(monsterId) ? "?" : monsterId;
        return $"MonsterSkill row {rowIndex} (SkillIDX={skillIdText}, MonsterID={monsterIdText})";
    }

    /// <summary>
    /// Throws when the element is absent or its text is not an integer; blank text fails parsing
    /// and is rejected too. NumberStyles.Integer allows surrounding whitespace and a leading sign,
    /// so " -3 " parses to -3, while "1.5" and "abc" throw with the record context.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException(
                $"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Returns 0 for a missing element, blank text or any text that does not parse. "abc" and "2.5"
    /// both silently become 0, unlike the required variant, which throws.
    /// </summary>
    private static int ReadOptionalInt(XElement parent, string elementName)
    {
        var element = parent.Element(elementName);
        if (element is null || string.IsNullOrWhiteSpace(element.Value))
        {
            return 0;
        }

        return int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
            ? value
            : 0;
    }

    /// <summary>
    /// Level must fit a byte after parsing: "255" passes, "256" and "-1" throw with the row
    /// context.
    /// </summary>
    private static byte ReadRequiredTinyInt(XElement parent, string elementName, string recordContext)
    {
        var value = ReadRequiredInt(parent, elementName, recordContext);
        if (value < byte.MinValue || value > byte.MaxValue)
        {
            throw new InvalidOperationException(
                $"{recordContext} field '{elementName}' exceeds byte range: '{value}'.");
        }

        return (byte)value;
    }

    /// <summary>
    /// Clamps instead of throwing. Values below 0 become 0 and values above 255 become 255, so the
    /// byte cast never wraps.
    /// </summary>
    private static byte ReadOptionalTinyInt(XElement parent, string elementName)
    {
        var value = ReadOptionalInt(parent, elementName);
        if (value < byte.MinValue)
        {
            return 0;
        }

        if (value > byte.MaxValue)
        {
            return byte.MaxValue;
        }

        return (byte)value;
    }

    /// <summary>
    /// Blank or missing text gives 0, but text that does not parse throws. The message names only
    /// the field, not the row. Thousands separators and exponents are accepted, and the result is
    /// rounded to two places with midpoints away from zero: "1,234.565" gives 1234.57 and "0.125"
    /// gives 0.13.
    /// </summary>
    private static decimal ReadOptionalDecimal(XElement parent, string elementName)
    {
        var element = parent.Element(elementName);
        if (element is null || string.IsNullOrWhiteSpace(element.Value))
        {
            return 0m;
        }

        if (!decimal.TryParse(
                element.Value,
                NumberStyles.Float | NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture,
                out var value))
        {
            throw new InvalidOperationException(
                $"Field '{elementName}' has invalid numeric value '{element.Value}'.");
        }

        return decimal.Round(value, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// The Name element itself is required, but its text may be empty. Blank text becomes a
    /// generated name: MonsterID 7 gives "Monster_7". The length limit is checked after trimming
    /// and after the fallback, so the generated name is bounded too.
    /// </summary>
    private static string ReadNameWithFallback(
        XElement parent,
        string recordContext,
        int monsterId,
        int maxLength)
    {
        var nameElement = parent.Element("Name");
        if (nameElement is null)
        {
            throw new InvalidOperationException(
                $"{recordContext} is missing required field 'Name'.");
        }

        var value = nameElement.Value.Trim();
        if (string.IsNullOrWhiteSpace(value))
        {
            value = $"Monster_{monsterId}";
        }
        if (value.Length > maxLength)
        {
            throw new InvalidOperationException(
                $"{recordContext} field 'Name' exceeds {maxLength} characters.");
        }

        return value;
    }

    /// <summary>
    /// Holds one Monster element's values, already converted to the types the insert parameters
    /// receive. Id is a long while Type, read from the same MonsterID, is an int.
    /// </summary>
    private sealed class MonsterBaseInfoRecord
    {
        public long Id { get; init; }
        public int Type { get; init; }
        public int Model { get; init; }
        public string Name { get; init; } = string.Empty;
        public byte Level { get; init; }
        public int ViewRange { get; init; }
        public int HuntRange { get; init; }
        public int ReactionType { get; init; }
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
        public int Class { get; init; }
    }

    /// <summary>
    /// Holds one Skill element's values, which feed both the MonsterSkill insert (Type, SkillId)
    /// and the MonsterSkillInfo insert (all fields).
    /// </summary>
    private sealed class MonsterSkillRecord
    {
        public int SkillId { get; init; }
        public int Type { get; init; }
        public int MinValue { get; init; }
        public int MaxValue { get; init; }
        public int CastingTime { get; init; }
        public int Cooldown { get; init; }
        public byte TargetCount { get; init; }
        public byte TargetMin { get; init; }
        public byte TargetMax { get; init; }
        public byte UseTerms { get; init; }
        public int RangeId { get; init; }
        public decimal AnimationDelay { get; init; }
        public byte ActiveType { get; init; }
        public int SkillType { get; init; }
        public decimal NoticeTime { get; init; }
    }
}
