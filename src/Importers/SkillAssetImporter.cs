/*
 * Reads three XML exports (skills, tamer skills and area checks), checks their shape and values,
 * and turns the skill and tamer-skill rows into in-memory records. ValidateXml stops after that
 * parsing and only reports counts. ImportReplace parses the same way, then opens one SQL Server
 * transaction. Inside it, it counts and deletes the existing rows of four Asset tables, inserts
 * the new rows with explicit Ids, reseeds each identity and commits. The area-check file is only
 * validated and counted, never written. Any bad field stops the run with an
 * InvalidOperationException naming the row and field.
 */
using System.Data.Common;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public static class SkillAssetImporter
{
    /// <summary>
    /// Every TamerSkill row gets this duration; nothing in TamerSkill.xml is read for it.
    /// </summary>
    private const int FixedTamerSkillDurationSeconds = 30;

    /// <summary>
    /// Runs the full parse and validation with no database access, so a file that passes here has
    /// the same row counts ImportReplace would insert; the Deleted* summary fields stay at their
    /// defaults.
    /// </summary>
    public static SkillAssetImportSummary ValidateXml(string skillXmlPath, string tamerSkillXmlPath, string areaCheckXmlPath)
    {
        SkillImportPackage package = LoadPackage(skillXmlPath, tamerSkillXmlPath, areaCheckXmlPath);
        return new SkillAssetImportSummary
        {
            SkillInfoCount = package.SkillInfo.Count,
            SkillCodeCount = package.SkillCodes.Count,
            SkillCodeApplyCount = package.SkillCodeApplies.Count,
            TamerSkillCount = package.TamerSkills.Count,
            AreaCheckCount = package.AreaCheckCount,
            InvalidInvokeRateCount = package.InvalidInvokeRateCount,
            IgnoredMemorySkillCount = package.IgnoredMemorySkillCount
        };
    }

    /// <summary>
    /// Replaces the whole content of the SkillInfo, SkillCode, SkillCodeApply and TamerSkill tables
    /// in one transaction, so either all four are replaced or none are. Parsing happens before the
    /// connection opens, so a malformed file never touches the database.
    /// </summary>
    public static SkillAssetImportSummary ImportReplace(string connectionString, string skillXmlPath, string tamerSkillXmlPath, string areaCheckXmlPath)
    {
        SkillImportPackage package = LoadPackage(skillXmlPath, tamerSkillXmlPath, areaCheckXmlPath);
        // Only an empty skill list is rejected; an empty TamerSkill.xml still clears and reseeds
        // its table.
        if (package.SkillInfo.Count == 0)
            throw new InvalidOperationException("Skill.xml does not contain any SkillData rows.");

        using var connection = new SqlConnection(connectionString);
        connection.Open();
        using SqlTransaction transaction = connection.BeginTransaction();
        try
        {
            // Counts are read before the deletes and inside the same transaction, so the summary
            // reports exactly the rows this run removed.
            int deletedApplyCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[SkillCodeApply];");
            int deletedSkillCodeCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[SkillCode];");
            int deletedSkillInfoCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[SkillInfo];");
            int deletedTamerSkillCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[TamerSkill];");

            // Apply rows carry SkillCodeAssetId values pointing at SkillCode Ids, so they are
            // deleted before the codes they point to.
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[SkillCodeApply];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[SkillCode];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[TamerSkill];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[SkillInfo];");

            // Codes are inserted before applies for the same reason: each apply row's
            // SkillCodeAssetId names a SkillCode Id that must already exist.
            InsertSkillInfo(connection, transaction, package.SkillInfo);
            InsertSkillCode(connection, transaction, package.SkillCodes);
            InsertSkillCodeApply(connection, transaction, package.SkillCodeApplies);
            InsertTamerSkill(connection, transaction, package.TamerSkills);

            // All Ids were assigned 1..N in LoadPackage, so reseeding to N puts the identity's
            // current value at the highest explicit Id. With 250 skills the reseed value is 250,
            // and rows added later by normal inserts continue after it instead of colliding with
            // the imported ones.
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[SkillInfo]', RESEED, {package.SkillInfo.Count});");
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[SkillCode]', RESEED, {package.SkillCodes.Count});");
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[SkillCodeApply]', RESEED, {package.SkillCodeApplies.Count});");
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[TamerSkill]', RESEED, {package.TamerSkills.Count});");

            transaction.Commit();
            return new SkillAssetImportSummary
            {
                SkillInfoCount = package.SkillInfo.Count,
                SkillCodeCount = package.SkillCodes.Count,
                SkillCodeApplyCount = package.SkillCodeApplies.Count,
                TamerSkillCount = package.TamerSkills.Count,
                AreaCheckCount = package.AreaCheckCount,
                InvalidInvokeRateCount = package.InvalidInvokeRateCount,
                IgnoredMemorySkillCount = package.IgnoredMemorySkillCount,
                DeletedSkillInfoCount = deletedSkillInfoCount,
                DeletedSkillCodeCount = deletedSkillCodeCount,
                DeletedSkillCodeApplyCount = deletedApplyCount,
                DeletedTamerSkillCount = deletedTamerSkillCount
            };
        }
        catch
        {
            // IDENTITY_INSERT is a session setting and SQL Server allows it ON for only one table
            // per session. A failure in the middle of an insert loop leaves it ON, so each table
            // is switched off before rolling back. Each attempt swallows its own error, so one
            // failed cleanup cannot skip the rest or replace the original exception that the bare
            // throw rethrows.
            TryDisableIdentityInsert(connection, transaction, "[Asset].[SkillInfo]");
            TryDisableIdentityInsert(connection, transaction, "[Asset].[SkillCode]");
            TryDisableIdentityInsert(connection, transaction, "[Asset].[SkillCodeApply]");
            TryDisableIdentityInsert(connection, transaction, "[Asset].[TamerSkill]");
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Parses Skill.xml completely before TamerSkill.xml and AreaCheck.xml, so the first error
    /// reported is always from the skill file when it has one. Each SkillData element yields one
    /// SkillCode row, exactly three SkillCodeApply rows and one SkillInfo row.
    /// </summary>
    private static SkillImportPackage LoadPackage(string skillXmlPath, string tamerSkillXmlPath, string areaCheckXmlPath)
    {
        List<SkillInfoRecord> skillInfoRecords = new();
        List<SkillCodeRecord> skillCodeRecords = new();
        List<SkillCodeApplyRecord> skillCodeApplyRecords = new();
        int invalidInvokeRateCount = 0;
        int memorySkillCount = 0;

        XDocument skillDocument = LoadDocument(skillXmlPath, "Skill.xml");
        XElement skillRoot = RequireRoot(skillDocument, "SkillDataArray", "Skill.xml");
        // Counters start at 1 because ImportReplace reseeds identities to the row count, which
        // only matches when Ids run 1..N without gaps.
        int nextSkillInfoId = 1;
        int nextSkillCodeId = 1;
        int nextSkillCodeApplyId = 1;

        foreach (XElement skillElement in skillRoot.Elements("SkillData"))
        {
            // Built before nextSkillInfoId is advanced, so the row number in error messages is the
            // 1-based position of the SkillData element.
            string recordContext = BuildSkillContext(skillElement, nextSkillInfoId);
            // A missing SkillApply element becomes an empty list and fails the count check below
            // rather than throwing a null reference.
            var applyElements = skillElement.Element("SkillApply")?.Elements("IncreaseApply").ToList() ?? new List<XElement>();
            if (applyElements.Count != 3)
                throw new InvalidOperationException($"{recordContext} must contain exactly 3 IncreaseApply rows.");

            // The value must still be a valid integer, but a nonzero value only increases the
            // ignored counter; the skill is imported normally and MemoryChips is written as 0.
            int memorySkill = ReadRequiredInt(skillElement, "s_nMemorySkill", recordContext);
            if (memorySkill != 0)
                memorySkillCount++;

            // This Id is shared by the SkillInfo row built below, because both counters advance
            // once per SkillData element; apply rows link to it through SkillCodeAssetId.
            var skillCodeRecord = new SkillCodeRecord
            {
                Id = nextSkillCodeId,
                SkillCode = ReadRequiredInt(skillElement, "s_dwID", recordContext),
                Comment = ReadOptionalString(skillElement, "s_szComment", 500)
            };
            skillCodeRecords.Add(skillCodeRecord);

            // The s_nB value of apply 1, 2 and 3 becomes the First, Second and Third condition
            // code of the SkillInfo row, in document order.
            var conditionCodes = new int[3];
            for (int applyIndex = 0; applyIndex < applyElements.Count; applyIndex++)
            {
                var applyElement = applyElements[applyIndex];
                string applyContext = $"{recordContext} IncreaseApply #{applyIndex + 1}";

                int invokeRate = ReadRequiredInt(applyElement, "s_nInvoke_Rate", applyContext);
                // Rates are expected in 0..10000; anything outside is counted and stored as a zero
                // chance instead of stopping the import.
                bool isInvalidInvokeRate = invokeRate is < 0 or > 10000;
                if (isInvalidInvokeRate)
                    invalidInvokeRateCount++;

                int applyValue = ReadRequiredInt(applyElement, "s_nB", applyContext);
                conditionCodes[applyIndex] = applyValue;

                // Chance divides the rate by 100 and rounds halves away from zero: 2550 gives 25.5
                // and becomes 26, 10000 becomes 100, 49 becomes 0. Apply Ids run continuously
                // across all skills, so the second skill's applies are 4, 5 and 6.
                skillCodeApplyRecords.Add(new SkillCodeApplyRecord
                {
                    Id = nextSkillCodeApplyId++,
                    Type = ReadRequiredInt(applyElement, "s_nID", applyContext),
                    Attribute = ReadRequiredInt(applyElement, "s_nA", applyContext),
                    Value = applyValue,
                    Chance = isInvalidInvokeRate ? 0 : (int)Math.Round(invokeRate / 100d, MidpointRounding.AwayFromZero),
                    AdditionalValue = ReadRequiredInt(applyElement, "s_nC", applyContext),
                    IncreaseValue = ReadRequiredInt(applyElement, "s_nIncrease_B_Point", applyContext),
                    SkillCodeAssetId = skillCodeRecord.Id
                });
            }

            // Value and MemoryChips are always 0. Name is cut to 50 characters, and Description
            // reuses s_szComment cut to 500, the same text stored as the SkillCode Comment.
            // Byte-typed fields go through ReadRequiredTinyInt and throw when outside 0..255.
            skillInfoRecords.Add(new SkillInfoRecord
            {
                Id = nextSkillInfoId++,
                SkillId = skillCodeRecord.SkillCode,
                Name = ReadOptionalString(skillElement, "s_szName", 50),
                DSUsage = ReadRequiredInt(skillElement, "s_nUseDS", recordContext),
                HPUsage = ReadRequiredInt(skillElement, "s_nUseHP", recordContext),
                Value = 0,
                CastingTime = ReadRequiredDecimal(skillElement, "s_fCastingTime", recordContext),
                Cooldown = RoundRequiredFloatToInt(skillElement, "s_fCooldownTime", recordContext),
                MaxLevel = ReadRequiredTinyInt(skillElement, "s_nMaxLevel", recordContext),
                RequiredPoints = ReadRequiredTinyInt(skillElement, "s_nLevelupPoint", recordContext),
                Target = ReadRequiredTinyInt(skillElement, "s_nTarget", recordContext),
                AreaOfEffect = ReadRequiredInt(skillElement, "s_nAttSphere", recordContext),
                AoEMinDamage = RoundRequiredFloatToInt(skillElement, "s_fAttRange_MinDmg", recordContext),
                AoEMaxDamage = RoundRequiredFloatToInt(skillElement, "s_fAttRange_MaxDmg", recordContext),
                Range = RoundRequiredFloatToInt(skillElement, "s_fAttRange", recordContext),
                UnlockLevel = ReadRequiredTinyInt(skillElement, "s_nLimitLevel", recordContext),
                MemoryChips = 0,
                FirstConditionCode = conditionCodes[0],
                SecondConditionCode = conditionCodes[1],
                ThirdConditionCode = conditionCodes[2],
                Type = ReadRequiredInt(skillElement, "s_nAttType", recordContext),
                Description = ReadOptionalString(skillElement, "s_szComment", 500),
                FamilyType = ReadRequiredTinyInt(skillElement, "s_nFamilyType", recordContext),
                SkillType = ReadRequiredInt(skillElement, "s_nSkillType", recordContext)
            });

            // Advanced only after the apply rows are built, because they read skillCodeRecord.Id;
            // it stays equal to nextSkillInfoId.
            nextSkillCodeId++;
        }

        // These files are read only after every skill row has parsed, and their errors surface the
        // same way.
        List<TamerSkillRecord> tamerSkillRecords = LoadTamerSkills(tamerSkillXmlPath);
        int areaCheckCount = LoadAreaCheckCount(areaCheckXmlPath);

        return new SkillImportPackage
        {
            SkillInfo = skillInfoRecords,
            SkillCodes = skillCodeRecords,
            SkillCodeApplies = skillCodeApplyRecords,
            TamerSkills = tamerSkillRecords,
            AreaCheckCount = areaCheckCount,
            InvalidInvokeRateCount = invalidInvokeRateCount,
            IgnoredMemorySkillCount = memorySkillCount
        };
    }

    /// <summary>
    /// Maps each TamerSkill element to a record with sequential Ids from 1; the row number in error
    /// messages equals the record's Id. BuffId comes from s_dwFactor2, and Duration is the fixed
    /// constant.
    /// </summary>
    private static List<TamerSkillRecord> LoadTamerSkills(string tamerSkillXmlPath)
    {
        XDocument document = LoadDocument(tamerSkillXmlPath, "TamerSkill.xml");
        XElement root = RequireRoot(document, "TamerSkillArray", "TamerSkill.xml");
        var records = new List<TamerSkillRecord>();
        int nextId = 1;

        foreach (XElement element in root.Elements("TamerSkill"))
        {
            string recordContext = $"TamerSkill row {nextId}";
            records.Add(new TamerSkillRecord
            {
                Id = nextId++,
                SkillId = ReadRequiredInt(element, "s_nIndex", recordContext),
                SkillCode = ReadRequiredInt(element, "s_dwSkillCode", recordContext),
                Duration = FixedTamerSkillDurationSeconds,
                Type = ReadRequiredInt(element, "s_nType", recordContext),
                BuffId = ReadRequiredInt(element, "s_dwFactor2", recordContext)
            });
        }

        return records;
    }

    /// <summary>
    /// Validates each AreaCheck element and returns how many there are; nothing from this file is
    /// kept or inserted.
    /// </summary>
    private static int LoadAreaCheckCount(string areaCheckXmlPath)
    {
        XDocument document = LoadDocument(areaCheckXmlPath, "AreaCheck.xml");
        XElement root = RequireRoot(document, "AreaCheckArray", "AreaCheck.xml");
        int count = 0;
        foreach (XElement element in root.Elements("AreaCheck"))
        {
            count++;
            string recordContext = $"AreaCheck row {count}";
            // Result is discarded; the call only enforces that the index is present and a valid
            // integer.
            ReadRequiredInt(element, "s_dwIndex", recordContext);
            // A missing s_nArea container counts as zero areas and fails the check, the same as a
            // list of the wrong length.
            var areaCount = element.Element("s_nArea")?.Elements("Area").Count() ?? 0;
            if (areaCount != 30)
                throw new InvalidOperationException($"{recordContext} must contain exactly 30 Area values.");
        }
        return count;
    }

    /// <summary>
    /// Turns IDENTITY_INSERT on so the explicit Ids from LoadPackage are accepted. One command is
    /// built and reused for every row, changing only parameter values. The setting is switched off
    /// at the end because the next table's ON would fail while this one is still on.
    /// </summary>
    private static void InsertSkillInfo(SqlConnection connection, SqlTransaction transaction, List<SkillInfoRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[SkillInfo] ON;");
        using var command = new SqlCommand(
            """
            INSERT INTO [Asset].[SkillInfo]
            ([Id], [SkillId], [Name], [DSUsage], [HPUsage], [Value], [CastingTime], [Cooldown], [MaxLevel], [RequiredPoints], [Target], [AreaOfEffect], [AoEMinDamage], [AoEMaxDamage], [Range], [UnlockLevel], [MemoryChips], [FirstConditionCode], [SecondConditionCode], [ThirdConditionCode], [Type], [Description], [FamilyType], [SkillType])
            VALUES
            (@Id, @SkillId, @Name, @DSUsage, @HPUsage, @Value, @CastingTime, @Cooldown, @MaxLevel, @RequiredPoints, @Target, @AreaOfEffect, @AoEMinDamage, @AoEMaxDamage, @Range, @UnlockLevel, @MemoryChips, @FirstConditionCode, @SecondConditionCode, @ThirdConditionCode, @Type, @Description, @FamilyType, @SkillType);
            """,
            connection,
            transaction);

        // Parameters start as DBNull with no declared SqlDbType, so each one's database type is
        // inferred from the value assigned before each execute.
        AddParameters(command, "@Id", "@SkillId", "@Name", "@DSUsage", "@HPUsage", "@Value", "@CastingTime", "@Cooldown", "@MaxLevel", "@RequiredPoints", "@Target", "@AreaOfEffect", "@AoEMinDamage", "@AoEMaxDamage", "@Range", "@UnlockLevel", "@MemoryChips", "@FirstConditionCode", "@SecondConditionCode", "@ThirdConditionCode", "@Type", "@Description", "@FamilyType", "@SkillType");

        foreach (SkillInfoRecord record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@SkillId"].Value = record.SkillId;
            command.Parameters["@Name"].Value = record.Name;
            command.Parameters["@DSUsage"].Value = record.DSUsage;
            command.Parameters["@HPUsage"].Value = record.HPUsage;
            command.Parameters["@Value"].Value = record.Value;
            command.Parameters["@CastingTime"].Value = record.CastingTime;
            command.Parameters["@Cooldown"].Value = record.Cooldown;
            command.Parameters["@MaxLevel"].Value = record.MaxLevel;
            command.Parameters["@RequiredPoints"].Value = record.RequiredPoints;
            command.Parameters["@Target"].Value = record.Target;
            command.Parameters["@AreaOfEffect"].Value = record.AreaOfEffect;
            command.Parameters["@AoEMinDamage"].Value = record.AoEMinDamage;
            command.Parameters["@AoEMaxDamage"].Value = record.AoEMaxDamage;
            command.Parameters["@Range"].Value = record.Range;
            command.Parameters["@UnlockLevel"].Value = record.UnlockLevel;
            command.Parameters["@MemoryChips"].Value = record.MemoryChips;
            command.Parameters["@FirstConditionCode"].Value = record.FirstConditionCode;
            command.Parameters["@SecondConditionCode"].Value = record.SecondConditionCode;
            command.Parameters["@ThirdConditionCode"].Value = record.ThirdConditionCode;
            command.Parameters["@Type"].Value = record.Type;
            command.Parameters["@Description"].Value = record.Description;
            command.Parameters["@FamilyType"].Value = record.FamilyType;
            command.Parameters["@SkillType"].Value = record.SkillType;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[SkillInfo] OFF;");
    }

    /// <summary>
    /// Same pattern as InsertSkillInfo for the three SkillCode columns; it must run before
    /// InsertSkillCodeApply.
    /// </summary>
    private static void InsertSkillCode(SqlConnection connection, SqlTransaction transaction, List<SkillCodeRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[SkillCode] ON;");
        using var command = new SqlCommand("INSERT INTO [Asset].[SkillCode] ([Id], [SkillCode], [Comment]) VALUES (@Id, @SkillCode, @Comment);", connection, transaction);
        AddParameters(command, "@Id", "@SkillCode", "@Comment");

        foreach (SkillCodeRecord record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@SkillCode"].Value = record.SkillCode;
            command.Parameters["@Comment"].Value = record.Comment;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[SkillCode] OFF;");
    }

    /// <summary>
    /// Same reuse pattern; SkillCodeAssetId values refer to SkillCode Ids inserted just before.
    /// </summary>
    private static void InsertSkillCodeApply(SqlConnection connection, SqlTransaction transaction, List<SkillCodeApplyRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[SkillCodeApply] ON;");
        using var command = new SqlCommand(
            """
            INSERT INTO [Asset].[SkillCodeApply]
            ([Id], [Type], [Attribute], [Value], [AdditionalValue], [SkillCodeAssetId], [IncreaseValue], [Chance])
            VALUES
            (@Id, @Type, @Attribute, @Value, @AdditionalValue, @SkillCodeAssetId, @IncreaseValue, @Chance);
            """,
            connection,
            transaction);

        AddParameters(command, "@Id", "@Type", "@Attribute", "@Value", "@AdditionalValue", "@SkillCodeAssetId", "@IncreaseValue", "@Chance");

        foreach (SkillCodeApplyRecord record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@Type"].Value = record.Type;
            command.Parameters["@Attribute"].Value = record.Attribute;
            command.Parameters["@Value"].Value = record.Value;
            command.Parameters["@AdditionalValue"].Value = record.AdditionalValue;
            command.Parameters["@SkillCodeAssetId"].Value = record.SkillCodeAssetId;
            command.Parameters["@IncreaseValue"].Value = record.IncreaseValue;
            command.Parameters["@Chance"].Value = record.Chance;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[SkillCodeApply] OFF;");
    }

    /// <summary>
    /// Same pattern; Duration is always the fixed constant carried in the record.
    /// </summary>
    private static void InsertTamerSkill(SqlConnection connection, SqlTransaction transaction, List<TamerSkillRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[TamerSkill] ON;");
        using var command = new SqlCommand(
            """
            INSERT INTO [Asset].[TamerSkill]
            ([Id], [SkillId], [SkillCode], [Duration], [BuffId], [Type])
            VALUES
            (@Id, @SkillId, @SkillCode, @Duration, @BuffId, @Type);
            """,
            connection,
            transaction);

        AddParameters(command, "@Id", "@SkillId", "@SkillCode", "@Duration", "@BuffId", "@Type");

        foreach (TamerSkillRecord record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@SkillId"].Value = record.SkillId;
            command.Parameters["@SkillCode"].Value = record.SkillCode;
            command.Parameters["@Duration"].Value = record.Duration;
            command.Parameters["@BuffId"].Value = record.BuffId;
            command.Parameters["@Type"].Value = record.Type;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[TamerSkill] OFF;");
    }

    /// <summary>
    /// Checks existence first so a missing file reports its friendly name; malformed XML still
    /// fails inside XDocument.Load with its own exception.
    /// </summary>
    private static XDocument LoadDocument(string xmlPath, string fileName)
    {
        if (!File.Exists(xmlPath))
            throw new FileNotFoundException($"{fileName} not found.", xmlPath);

        return XDocument.Load(xmlPath);
    }

    /// <summary>
    /// Compares only the local name, ordinal and case-sensitive, so a namespaced root with the
    /// right local name is accepted while a wrongly cased one is not.
    /// </summary>
    private static XElement RequireRoot(XDocument document, string rootName, string fileName)
    {
        XElement? root = document.Root;
        if (root == null || !string.Equals(root.Name.LocalName, rootName, StringComparison.Ordinal))
            throw new InvalidOperationException($"{fileName} root node must be <{rootName}>.");

        return root;
    }

    /// <summary>
    /// Produces the prefix for skill error messages from raw text, since it runs before any field
    /// is validated. With an id element of 1001 and a blank name on the third element the result is
    /// "Skill row 3 (SkillId=1001)"; a missing id shows as "?".
    /// </summary>
    private static string BuildSkillContext(XElement skillElement, int rowIndex)
    {
        string? skillId = skillElement.Element("s_dwID")?.Value?.Trim() ?? "?";
        string? name = skillElement.Element("s_szName")?.Value?.Trim() ?? string.Empty;
        return string.IsNullOrWhiteSpace(name)
            ? $"Skill row {rowIndex} (SkillId={skillId})"
            : $"Skill row {rowIndex} (SkillId={skillId}, Name={name})";
    }

    /// <summary>
    /// Invariant culture with NumberStyles.Integer allows surrounding whitespace and a leading sign
    /// but no decimal point or thousands separator, so "12.0" fails. A value beyond the int range
    /// also fails the TryParse and is reported as invalid.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        XElement? element = parent.Element(elementName);
        if (element == null)
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");

        return value;
    }

    /// <summary>
    /// Narrows to the 0..255 range of a SQL tinyint: 255 passes, 256 and -1 throw with the parsed
    /// value in the message.
    /// </summary>
    private static byte ReadRequiredTinyInt(XElement parent, string elementName, string recordContext)
    {
        int value = ReadRequiredInt(parent, elementName, recordContext);
        if (value is < byte.MinValue or > byte.MaxValue)
            throw new InvalidOperationException($"{recordContext} has out-of-range tinyint value in '{elementName}': '{value}'.");

        return (byte)value;
    }

    /// <summary>
    /// NumberStyles.Float accepts a decimal point, a sign and an exponent, so "2.5E-1" reads as
    /// 0.25. The result is rounded to two places away from zero, so 1.005 becomes 1.01.
    /// </summary>
    private static decimal ReadRequiredDecimal(XElement parent, string elementName, string recordContext)
    {
        XElement? element = parent.Element(elementName);
        if (element == null)
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        if (!decimal.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal value))
            throw new InvalidOperationException($"{recordContext} has invalid decimal value in '{elementName}': '{element.Value}'.");

        return Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Parsing into decimal keeps the text's exact digits, so halves round as written: 2.5 becomes
    /// 3 and -2.5 becomes -3. The range check runs on the unrounded value before the cast, so any
    /// value beyond the int range throws here rather than overflowing.
    /// </summary>
    private static int RoundRequiredFloatToInt(XElement parent, string elementName, string recordContext)
    {
        XElement? element = parent.Element(elementName);
        if (element == null)
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        if (!decimal.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal value))
            throw new InvalidOperationException($"{recordContext} has invalid float value in '{elementName}': '{element.Value}'.");

        if (value < int.MinValue || value > int.MaxValue)
            throw new InvalidOperationException($"{recordContext} has out-of-range int value in '{elementName}': '{element.Value}'.");

        return (int)Math.Round(value, 0, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Never returns null: a missing element gives an empty string, so the column receives ''
    /// rather than NULL. Text is trimmed first, then cut to maxLength characters, so a 60-character
    /// name keeps its first 50.
    /// </summary>
    private static string ReadOptionalString(XElement parent, string elementName, int maxLength)
    {
        string? value = parent.Element(elementName)?.Value?.Trim() ?? string.Empty;
        return value.Length <= maxLength ? value : value[..maxLength];
    }

    /// <summary>
    /// Used only for the COUNT(*) queries; the scalar is converted to int for the summary.
    /// </summary>
    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        object? value = command.ExecuteScalar();
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Only declares the names; callers assign values per row before each execute.
    /// </summary>
    private static void AddParameters(SqlCommand command, params string[] names)
    {
        foreach (string name in names)
            command.Parameters.Add(new SqlParameter(name, DBNull.Value));
    }

    /// <summary>
    /// Best-effort cleanup used only from the rollback path; a failure here is swallowed.
    /// </summary>
    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction, string tableName)
    {
        try
        {
            ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT " + tableName + " OFF;");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Carries the parsed records and counters from LoadPackage to both public methods. The four
    /// lists are inserted in full, and the three counts go only into the summary.
    /// </summary>
    private sealed class SkillImportPackage
    {
        public List<SkillInfoRecord> SkillInfo { get; init; } = new();
        public List<SkillCodeRecord> SkillCodes { get; init; } = new();
        public List<SkillCodeApplyRecord> SkillCodeApplies { get; init; } = new();
        public List<TamerSkillRecord> TamerSkills { get; init; } = new();
        public int AreaCheckCount { get; init; }
        public int InvalidInvokeRateCount { get; init; }
        public int IgnoredMemorySkillCount { get; init; }
    }

    /// <summary>
    /// One SkillInfo row per SkillData element; properties map one-to-one to the INSERT columns,
    /// and the byte-typed ones were range-checked to 0..255.
    /// </summary>
    private sealed class SkillInfoRecord
    {
        public int Id { get; init; }
        public int SkillId { get; init; }
        public string Name { get; init; } = string.Empty;
        public int DSUsage { get; init; }
        public int HPUsage { get; init; }
        public int Value { get; init; }
        public decimal CastingTime { get; init; }
        public int Cooldown { get; init; }
        public byte MaxLevel { get; init; }
        public byte RequiredPoints { get; init; }
        public byte Target { get; init; }
        public int AreaOfEffect { get; init; }
        public int AoEMinDamage { get; init; }
        public int AoEMaxDamage { get; init; }
        public int Range { get; init; }
        public byte UnlockLevel { get; init; }
        public byte MemoryChips { get; init; }
        public int FirstConditionCode { get; init; }
        public int SecondConditionCode { get; init; }
        public int ThirdConditionCode { get; init; }
        public int Type { get; init; }
        public string Description { get; init; } = string.Empty;
        public byte FamilyType { get; init; }
        public int SkillType { get; init; }
    }

    /// <summary>
    /// Id matches the SkillInfo row built from the same element; SkillCode holds the parsed s_dwID
    /// value.
    /// </summary>
    private sealed class SkillCodeRecord
    {
        public int Id { get; init; }
        public int SkillCode { get; init; }
        public string Comment { get; init; } = string.Empty;
    }

    /// <summary>
    /// Three per skill; SkillCodeAssetId is the owning SkillCode Id, and Chance is the invoke rate
    /// scaled to 0..100, or 0 when out of range.
    /// </summary>
    private sealed class SkillCodeApplyRecord
    {
        public int Id { get; init; }
        public int Type { get; init; }
        public int Attribute { get; init; }
        public int Value { get; init; }
        public int Chance { get; init; }
        public int AdditionalValue { get; init; }
        public int IncreaseValue { get; init; }
        public int SkillCodeAssetId { get; init; }
    }

    /// <summary>
    /// Id is the element's 1-based position; Duration always holds the fixed constant.
    /// </summary>
    private sealed class TamerSkillRecord
    {
        public int Id { get; init; }
        public int SkillId { get; init; }
        public int SkillCode { get; init; }
        public int Duration { get; init; }
        public int Type { get; init; }
        public int BuffId { get; init; }
    }
}
