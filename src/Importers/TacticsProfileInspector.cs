/*
 * Checks a folder of tactics-related XML tables that sit next to a TDBTactic file, counts their
 * rows and can compare the Digimon and item ids they reference against a SQL Server database.
 * ValidatePackage takes the folder from the given path and first gathers referenced ids from five
 * of the files. It then runs one validator per file. Each validator loads and checks the root
 * through LoadRequiredRoot, walks the rows in document order and throws on the first missing or
 * non-integer field, naming the row in the message. AssessDatabase repeats that validation, opens
 * a connection and fills the two missing-reference counts that validation leaves at zero.
 */
using Microsoft.Data.SqlClient;
using System.Globalization;
using System.Xml.Linq;

namespace XmlTool.Importers;

/// <summary>
/// Result of a package check. All counts are init-only except MissingDigimonBaseInfoCount and
/// MissingItemInfoCount. Those two have setters because AssessDatabase fills them on an object
/// ValidatePackage has already built, so after ValidatePackage alone they stay 0.
/// </summary>
public sealed class TacticsProfileSummary
{
    public int TacticCount { get; init; }
    public int TacticRequirementCount { get; init; }
    public int TacticsPlainCount { get; init; }
    public int EnchantItemCount { get; init; }
    public int EnchantStatCount { get; init; }
    public int EnchantStatValueCount { get; init; }
    public int TranscendInfoGroupCount { get; init; }
    public int TranscendInfoCount { get; init; }
    public int TranscendEvoCount { get; init; }
    public int TranscendEvoUseTypeCount { get; init; }
    public int TranscendEvoMaterialCount { get; init; }
    public int ExpDigimonCount { get; init; }
    public int ExpDigimonValueCount { get; init; }
    public int TranscendSameTypeGroupCount { get; init; }
    public int TranscendCorrectValueCount { get; init; }
    /// <summary>
    /// Counts extra occurrences, not distinct repeated ids: Id values 5, 5, 5, 7 give 2.
    /// </summary>
    public int DuplicateTacticIdCount { get; init; }
    public int DuplicatePlainIdCount { get; init; }
    public int DistinctTacticDigimonCount { get; init; }
    public int DistinctReferencedDigimonCount { get; init; }
    public int MissingDigimonBaseInfoCount { get; set; }
    public int DistinctReferencedItemCount { get; init; }
    public int MissingItemInfoCount { get; set; }
    /// <summary>
    /// Formatted by FormatRange as "min to max", or "n/a" when there are no values.
    /// </summary>
    public string TacticIdRange { get; init; } = string.Empty;
    public string TacticDigimonIdRange { get; init; } = string.Empty;
    /// <summary>
    /// Distinct dwMaxExp values in ascending order, joined with ", ". This is an empty string when
    /// no TranscendInfo rows exist.
    /// </summary>
    public string TranscendMaxExpValues { get; init; } = string.Empty;
}

public static class TacticsProfileInspector
{
    /// <summary>
    /// Either returns a complete summary or throws; no partial result is produced. Because
    /// CollectReferences runs before the validators, a missing companion file or a bad id field in
    /// those files fails first with a "reference" message that has no row number.
    /// </summary>
    public static TacticsProfileSummary ValidatePackage(string tdbTacticXmlPath)
    {
        // GetDirectoryName returns null only for a root path. For a bare file name it returns an
        // empty string, so the companion files then resolve against the current directory.
        var packageDirectory = Path.GetDirectoryName(tdbTacticXmlPath)
            ?? throw new InvalidOperationException("Tactics package path does not have a directory.");
        // Reads TacticsPlain, EnchantItemInfo, TranscendEvo and ExpDigimon as well as TDBTactic,
        // so these files are parsed twice per call.
        var references = CollectReferences(packageDirectory, tdbTacticXmlPath);

        var tactics = ValidateTdbTactics(tdbTacticXmlPath, out var requirementCount);
        var plainRows = ValidateTacticsPlain(RequiredPath(packageDirectory, "TacticsPlain.xml"));
        // Each validator returns its inner-row count and reports its outer-row count through an
        // out parameter. For example, this returns EnchantValueInfo rows and sets the
        // EnchantStatInfo row count.
        var enchantStatValueCount = ValidateEnchantStatInfo(RequiredPath(packageDirectory, "EnchantStatInfo.xml"), out var enchantStatCount);
        var transcendInfoCount = ValidateTranscendInfo(RequiredPath(packageDirectory, "TranscendInfo.xml"), out var transcendInfoGroupCount, out var maxExpValues);
        var transcendEvoMaterialCount = ValidateTranscendEvo(RequiredPath(packageDirectory, "TranscendEvo.xml"), out var transcendEvoCount, out var transcendEvoUseTypeCount);
        var expDigimonValueCount = ValidateExpDigimon(RequiredPath(packageDirectory, "ExpDigimon.xml"), out var expDigimonCount);
        var transcendCorrectValueCount = ValidateTranscendCorrect(RequiredPath(packageDirectory, "TranscendCorrect.xml"), out var sameTypeGroupCount);
        var enchantItemCount = ValidateEnchantItemInfo(RequiredPath(packageDirectory, "EnchantItemInfo.xml"));

        // The duplicate counts and ranges are computed from the kept id lists, which still contain
        // repeats.
        return new TacticsProfileSummary
        {
            TacticCount = tactics.Count,
            TacticRequirementCount = requirementCount,
            TacticsPlainCount = plainRows.Count,
            EnchantItemCount = enchantItemCount,
            EnchantStatCount = enchantStatCount,
            EnchantStatValueCount = enchantStatValueCount,
            TranscendInfoGroupCount = transcendInfoGroupCount,
            TranscendInfoCount = transcendInfoCount,
            TranscendEvoCount = transcendEvoCount,
            TranscendEvoUseTypeCount = transcendEvoUseTypeCount,
            TranscendEvoMaterialCount = transcendEvoMaterialCount,
            ExpDigimonCount = expDigimonCount,
            ExpDigimonValueCount = expDigimonValueCount,
            TranscendSameTypeGroupCount = sameTypeGroupCount,
            TranscendCorrectValueCount = transcendCorrectValueCount,
            DuplicateTacticIdCount = CountDuplicates(tactics.Select(x => x.Id)),
            DuplicatePlainIdCount = CountDuplicates(plainRows),
            DistinctTacticDigimonCount = tactics.Select(x => x.DigimonId).Distinct().Count(),
            DistinctReferencedDigimonCount = references.DigimonIds.Count,
            DistinctReferencedItemCount = references.ItemIds.Count,
            TacticIdRange = FormatRange(tactics.Select(x => x.Id)),
            TacticDigimonIdRange = FormatRange(tactics.Select(x => x.DigimonId)),
            TranscendMaxExpValues = maxExpValues
        };
    }

    /// <summary>
    /// Validation runs before the connection is opened, so a malformed package throws without
    /// touching the database. References are collected again here because ValidatePackage does not
    /// return its set.
    /// </summary>
    public static TacticsProfileSummary AssessDatabase(string connectionString, string tdbTacticXmlPath)
    {
        var packageDirectory = Path.GetDirectoryName(tdbTacticXmlPath)
            ?? throw new InvalidOperationException("Tactics package path does not have a directory.");
        var summary = ValidatePackage(tdbTacticXmlPath);
        var references = CollectReferences(packageDirectory, tdbTacticXmlPath);

        // The using declaration closes the connection when the method returns or throws.
        using var connection = new SqlConnection(connectionString);
        connection.Open();

        // Referenced Digimon ids are matched against the Type column, not against any other key of
        // DigimonBaseInfo.
        var digimonTypes = ReadIntSet(connection, "SELECT [Type] FROM [Asset].[DigimonBaseInfo];");
        var itemIds = ReadIntSet(connection, "SELECT [ItemId] FROM [Asset].[ItemInfo];");

        // The reference sets hold only positive ids, so zero or negative values never count as
        // missing. For example, references {101, 102} with types {101} give 1.
        summary.MissingDigimonBaseInfoCount = references.DigimonIds.Count(x => !digimonTypes.Contains(x));
        summary.MissingItemInfoCount = references.ItemIds.Count(x => !itemIds.Contains(x));

        return summary;
    }

    /// <summary>
    /// Requires at least one TDBTactic and at least one Requirement per tactic. Requirement fields
    /// are parsed only to prove they are integers, and their values are discarded.
    /// </summary>
    private static List<TacticRow> ValidateTdbTactics(string xmlPath, out int requirementCount)
    {
        var root = LoadRequiredRoot(xmlPath, "TDBTactics");
        var rows = new List<TacticRow>();
        requirementCount = 0;
        var index = 0;

        foreach (var element in root.Elements("TDBTactic"))
        {
            index++;
            // The index is 1-based in document order, so the message points at the nth TDBTactic
            // element.
            var rowContext = $"TDBTactic row {index}";
            var id = ReadRequiredInt(element, "Id", rowContext);
            var digimonId = ReadRequiredInt(element, "s_nDigimonID", rowContext);
            var requirements = element.Element("Requirements")
                ?? throw new InvalidOperationException($"{rowContext} is missing required <Requirements> node.");
            var requirementRows = requirements.Elements("Requirement").ToList();
            if (requirementRows.Count == 0)
                throw new InvalidOperationException($"{rowContext} does not contain any <Requirement> rows.");

            var requirementIndex = 0;
            foreach (var requirement in requirementRows)
            {
                requirementIndex++;
                var requirementContext = $"{rowContext} requirement {requirementIndex}";
                ReadRequiredInt(requirement, "GradeIndex", requirementContext);
                ReadRequiredInt(requirement, "s_nReqItemS_Type", requirementContext);
                ReadRequiredInt(requirement, "s_nReqItemCount", requirementContext);
                ReadRequiredInt(requirement, "s_nLimitLevel", requirementContext);
                ReadRequiredInt(requirement, "s_nViewWarning", requirementContext);
            }

            rows.Add(new TacticRow { Id = id, DigimonId = digimonId });
            // Added only after every requirement in the row has parsed, so the running total never
            // includes a row that failed.
            requirementCount += requirementRows.Count;
        }

        if (rows.Count == 0)
            throw new InvalidOperationException("TDBTactic.xml does not contain any <TDBTactic> rows.");

        return rows;
    }

    /// <summary>
    /// Returns the Id values with repeats kept so that CountDuplicates can measure them. The name
    /// and explanation must be present and non-empty, and the file must have at least one row.
    /// </summary>
    private static List<int> ValidateTacticsPlain(string xmlPath)
    {
        var root = LoadRequiredRoot(xmlPath, "TacticsPlainList");
        var ids = new List<int>();
        var index = 0;

        foreach (var element in root.Elements("TacticsPlain"))
        {
            index++;
            var rowContext = $"TacticsPlain row {index}";
            var id = ReadRequiredInt(element, "Id", rowContext);
            ReadRequiredInt(element, "s_dwTacticsMonID", rowContext);
            ReadRequiredString(element, "s_szTacticsName", rowContext);
            ReadRequiredString(element, "s_szTacticsExplain", rowContext);
            ids.Add(id);
        }

        if (ids.Count == 0)
            throw new InvalidOperationException("TacticsPlain.xml does not contain any <TacticsPlain> rows.");

        return ids;
    }

    /// <summary>
    /// Unlike the tactic tables, zero EnchantItemInfo rows is accepted and returns 0. rowCount and
    /// index always end equal.
    /// </summary>
    private static int ValidateEnchantItemInfo(string xmlPath)
    {
        var root = LoadRequiredRoot(xmlPath, "EnchantItemInfos");
        var rowCount = 0;
        var index = 0;

        foreach (var element in root.Elements("EnchantItemInfo"))
        {
            index++;
            var rowContext = $"EnchantItemInfo row {index}";
            ReadRequiredInt(element, "ItemCode", rowContext);
            ReadRequiredInt(element, "nLowLevel", rowContext);
            ReadRequiredInt(element, "nHighLevel", rowContext);
            ReadRequiredInt(element, "dwNeedMoney", rowContext);
            rowCount++;
        }

        return rowCount;
    }

    /// <summary>
    /// Zero stats are allowed, but each stat must have at least one EnchantValueInfo. valueIndex
    /// serves as both the per-row message number and the per-row count.
    /// </summary>
    private static int ValidateEnchantStatInfo(string xmlPath, out int statCount)
    {
        var root = LoadRequiredRoot(xmlPath, "EnchantStatInfos");
        var valueCount = 0;
        var index = 0;
        statCount = 0;

        foreach (var element in root.Elements("EnchantStatInfo"))
        {
            index++;
            statCount++;
            var rowContext = $"EnchantStatInfo row {index}";
            ReadRequiredInt(element, "StatId", rowContext);
            var enchantValues = element.Element("EnchantValues")
                ?? throw new InvalidOperationException($"{rowContext} is missing required <EnchantValues> node.");

            var valueIndex = 0;
            foreach (var value in enchantValues.Elements("EnchantValueInfo"))
            {
                valueIndex++;
                var valueContext = $"{rowContext} value {valueIndex}";
                ReadRequiredInt(value, "nLowEnchantLv", valueContext);
                ReadRequiredInt(value, "nHighEnchantLv", valueContext);
                ReadRequiredInt(value, "nDigimonGrowMinLv", valueContext);
                ReadRequiredInt(value, "nDigimonGrowMaxLv", valueContext);
                ReadRequiredInt(value, "nNormalEnchantMinValue", valueContext);
                ReadRequiredInt(value, "nNormalEnchantMaxValue", valueContext);
                ReadRequiredInt(value, "nSpecialEnchantValue", valueContext);
            }

            if (valueIndex == 0)
                throw new InvalidOperationException($"{rowContext} does not contain any <EnchantValueInfo> rows.");

            valueCount += valueIndex;
        }

        return valueCount;
    }

    /// <summary>
    /// Groups may have empty Entries. infoCount is not reset per group, so message numbering
    /// continues across groups: after three entries in group 1, the first entry of group 2 is
    /// reported as "info 4".
    /// </summary>
    private static int ValidateTranscendInfo(string xmlPath, out int groupCount, out string maxExpValues)
    {
        var root = LoadRequiredRoot(xmlPath, "TranscendInfoTable");
        var maxExps = new List<int>();
        var infoCount = 0;
        var groupIndex = 0;
        groupCount = 0;

        foreach (var group in root.Elements("TranscendGroup"))
        {
            groupIndex++;
            groupCount++;
            var groupContext = $"TranscendGroup row {groupIndex}";
            ReadRequiredInt(group, "CurrentEvoType", groupContext);
            var entries = group.Element("Entries")
                ?? throw new InvalidOperationException($"{groupContext} is missing required <Entries> node.");

            foreach (var info in entries.Elements("TranscendInfo"))
            {
                infoCount++;
                var infoContext = $"{groupContext} info {infoCount}";
                ReadRequiredInt(info, "CurrentGrowth", infoContext);
                ReadRequiredInt(info, "nNeedDigimonLv", infoContext);
                ReadRequiredInt(info, "nNeedEnchantLv", infoContext);
                ReadRequiredInt(info, "nNeedEvoMinType", infoContext);
                ReadRequiredInt(info, "nNeedEvoMaxType", infoContext);
                ReadRequiredInt(info, "nNeedScale", infoContext);
                ReadRequiredInt(info, "nNextDigimonGrowth", infoContext);
                ReadRequiredInt(info, "nNeedHatchLvMin", infoContext);
                ReadRequiredInt(info, "nNeedHatchLvMax", infoContext);
                ReadRequiredInt(info, "dwTransCost", infoContext);
                maxExps.Add(ReadRequiredInt(info, "dwMaxExp", infoContext));
            }
        }

        // For example, dwMaxExp values 500, 100, 500 give "100, 500".
        maxExpValues = string.Join(", ", maxExps.Distinct().OrderBy(x => x));
        return infoCount;
    }

    /// <summary>
    /// Walks TranscendEvo, then UseType, then Material. Only materials feed the returned count; the
    /// other two levels are reported through out parameters. Material messages carry no index, only
    /// the evo and use-type numbers.
    /// </summary>
    private static int ValidateTranscendEvo(string xmlPath, out int evoCount, out int useTypeCount)
    {
        var root = LoadRequiredRoot(xmlPath, "TranscendEvoTable");
        var materialCount = 0;
        var evoIndex = 0;
        evoCount = 0;
        useTypeCount = 0;

        foreach (var evo in root.Elements("TranscendEvo"))
        {
            evoIndex++;
            evoCount++;
            var evoContext = $"TranscendEvo row {evoIndex}";
            ReadRequiredInt(evo, "dwDigimonIndex", evoContext);
            var useTypes = evo.Element("UseTypes")
                ?? throw new InvalidOperationException($"{evoContext} is missing required <UseTypes> node.");

            var useTypeIndex = 0;
            foreach (var useType in useTypes.Elements("UseType"))
            {
                useTypeIndex++;
                useTypeCount++;
                var useTypeContext = $"{evoContext} use type {useTypeIndex}";
                // The UseType row itself contains a child element also named UseType, which is
                // read here.
                ReadRequiredInt(useType, "UseType", useTypeContext);
                var materials = useType.Element("Materials")
                    ?? throw new InvalidOperationException($"{useTypeContext} is missing required <Materials> node.");

                foreach (var material in materials.Elements("Material"))
                {
                    var materialContext = $"{useTypeContext} material";
                    ReadRequiredInt(material, "nNeedCount", materialContext);
                    ReadRequiredInt(material, "dwItemType", materialContext);
                    ReadRequiredInt(material, "dwMinExp", materialContext);
                    materialCount++;
                }
            }
        }

        return materialCount;
    }

    /// <summary>
    /// A Values node is required, but it may be empty. Such a row adds to expDigimonCount without
    /// adding to the returned value count.
    /// </summary>
    private static int ValidateExpDigimon(string xmlPath, out int expDigimonCount)
    {
        var root = LoadRequiredRoot(xmlPath, "ExpDigimonTable");
        var valueCount = 0;
        var digimonIndex = 0;
        expDigimonCount = 0;

        foreach (var expDigimon in root.Elements("ExpDigimon"))
        {
            digimonIndex++;
            expDigimonCount++;
            var digimonContext = $"ExpDigimon row {digimonIndex}";
            ReadRequiredInt(expDigimon, "DigimonId", digimonContext);
            var values = expDigimon.Element("Values")
                ?? throw new InvalidOperationException($"{digimonContext} is missing required <Values> node.");

            foreach (var value in values.Elements("Value"))
            {
                var valueContext = digimonContext + " value";
                ReadRequiredInt(value, "Growth", valueContext);
                ReadRequiredInt(value, "Exp", valueContext);
                valueCount++;
            }
        }

        return valueCount;
    }

    /// <summary>
    /// The root must carry an integer default field and a SameTypeGroups node. The default value is
    /// parsed only for validation, and groups with no CorrectValue rows are accepted.
    /// </summary>
    private static int ValidateTranscendCorrect(string xmlPath, out int sameTypeGroupCount)
    {
        var root = LoadRequiredRoot(xmlPath, "TranscendCorrectTable");
        ReadRequiredInt(root, "nEnchentDefaultCorrect", "TranscendCorrectTable");
        var sameTypeGroups = root.Element("SameTypeGroups")
            ?? throw new InvalidOperationException("TranscendCorrect.xml is missing required <SameTypeGroups> node.");
        var valueCount = 0;
        var groupIndex = 0;
        sameTypeGroupCount = 0;

        foreach (var group in sameTypeGroups.Elements("SameTypeGroup"))
        {
            groupIndex++;
            sameTypeGroupCount++;
            var groupContext = $"SameTypeGroup row {groupIndex}";
            ReadRequiredInt(group, "SameType", groupContext);
            var correctValues = group.Element("CorrectValues")
                ?? throw new InvalidOperationException($"{groupContext} is missing required <CorrectValues> node.");

            foreach (var correctValue in correctValues.Elements("CorrectValue"))
            {
                var valueContext = groupContext + " correct value";
                ReadRequiredInt(correctValue, "Growth", valueContext);
                ReadRequiredInt(correctValue, "Value", valueContext);
                valueCount++;
            }
        }

        return valueCount;
    }

    /// <summary>
    /// Builds two sets of positive ids across files. A Digimon id used both in TDBTactic and in
    /// ExpDigimon is counted once. Only TDBTactic's Requirements node is enforced here; structure
    /// in the other files is left to their validators.
    /// </summary>
    private static TacticsReferences CollectReferences(string packageDirectory, string tdbTacticXmlPath)
    {
        var digimonIds = new HashSet<int>();
        var itemIds = new HashSet<int>();

        var tdb = LoadRequiredRoot(tdbTacticXmlPath, "TDBTactics");
        foreach (var element in tdb.Elements("TDBTactic"))
        {
            var context = "TDBTactic reference";
            AddPositive(digimonIds, ReadRequiredInt(element, "s_nDigimonID", context));
            var requirements = element.Element("Requirements")
                ?? throw new InvalidOperationException($"{context} is missing required <Requirements> node.");
            foreach (var requirement in requirements.Elements("Requirement"))
                AddPositive(itemIds, ReadRequiredInt(requirement, "s_nReqItemS_Type", context));
        }

        var plain = LoadRequiredRoot(RequiredPath(packageDirectory, "TacticsPlain.xml"), "TacticsPlainList");
        foreach (var element in plain.Elements("TacticsPlain"))
            AddPositive(digimonIds, ReadRequiredInt(element, "s_dwTacticsMonID", "TacticsPlain reference"));

        var enchantItem = LoadRequiredRoot(RequiredPath(packageDirectory, "EnchantItemInfo.xml"), "EnchantItemInfos");
        foreach (var element in enchantItem.Elements("EnchantItemInfo"))
            AddPositive(itemIds, ReadRequiredInt(element, "ItemCode", "EnchantItemInfo reference"));

        var transcendEvo = LoadRequiredRoot(RequiredPath(packageDirectory, "TranscendEvo.xml"), "TranscendEvoTable");
        foreach (var evo in transcendEvo.Elements("TranscendEvo"))
        {
            AddPositive(digimonIds, ReadRequiredInt(evo, "dwDigimonIndex", "TranscendEvo reference"));
            // Elements chained on sequences yields nothing when UseTypes or Materials is absent,
            // so this loop does not throw for a missing node. ValidateTranscendEvo does throw in
            // that case.
            foreach (var material in evo.Elements("UseTypes").Elements("UseType").Elements("Materials").Elements("Material"))
                AddPositive(itemIds, ReadRequiredInt(material, "dwItemType", "TranscendEvo material reference"));
        }

        var expDigimon = LoadRequiredRoot(RequiredPath(packageDirectory, "ExpDigimon.xml"), "ExpDigimonTable");
        foreach (var element in expDigimon.Elements("ExpDigimon"))
            AddPositive(digimonIds, ReadRequiredInt(element, "DigimonId", "ExpDigimon reference"));

        return new TacticsReferences(digimonIds, itemIds);
    }

    /// <summary>
    /// Values of zero or below are treated as no reference and are skipped. The set silently
    /// ignores repeats.
    /// </summary>
    private static void AddPositive(HashSet<int> values, int value)
    {
        if (value > 0)
            values.Add(value);
    }

    /// <summary>
    /// Checking existence first gives a FileNotFoundException that names the file. Malformed XML
    /// still throws from XDocument.Load unwrapped. The root is compared by local name only.
    /// </summary>
    private static XElement LoadRequiredRoot(string xmlPath, string expectedRootName)
    {
        if (!File.Exists(xmlPath))
            throw new FileNotFoundException(Path.GetFileName(xmlPath) + " not found.", xmlPath);

        var document = XDocument.Load(xmlPath);
        var root = document.Root
            ?? throw new InvalidOperationException(Path.GetFileName(xmlPath) + " is missing a root node.");
        if (root.Name.LocalName != expectedRootName)
            throw new InvalidOperationException(Path.GetFileName(xmlPath) + " root node must be <" + expectedRootName + ">.");
        return root;
    }

    /// <summary>
    /// Joins the directory and file name, and throws FileNotFoundException with the full path when
    /// the file does not exist.
    /// </summary>
    private static string RequiredPath(string packageDirectory, string fileName)
    {
        var path = Path.Combine(packageDirectory, fileName);
        if (!File.Exists(path))
            throw new FileNotFoundException(fileName + " not found in Tactics package.", path);
        return path;
    }

    /// <summary>
    /// element.Value concatenates all descendant text. NumberStyles.Integer with the invariant
    /// culture allows surrounding whitespace and a leading sign, so " -5 " gives -5, while "1,000",
    /// "1.5", an empty value and out-of-range numbers all fail.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        return value;
    }

    /// <summary>
    /// Reads only the first column of each row. Convert.ToInt32 throws on a NULL value or on a
    /// number outside the int range. The set drops repeated values.
    /// </summary>
    private static HashSet<int> ReadIntSet(SqlConnection connection, string sql)
    {
        using var command = new SqlCommand(sql, connection);
        using var reader = command.ExecuteReader();
        var values = new HashSet<int>();
        while (reader.Read())
            values.Add(Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture));
        return values;
    }

    /// <summary>
    /// Only an empty value is rejected; text made only of whitespace passes.
    /// </summary>
    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        var value = element.Value;
        if (value.Length == 0)
            throw new InvalidOperationException($"{recordContext} has empty required value in '{elementName}'.");
        return value;
    }

    /// <summary>
    /// Each group of equal values adds its size minus one: 3, 3, 4, 4, 4 give 1 + 2 = 3.
    /// </summary>
    private static int CountDuplicates(IEnumerable<int> values)
    {
        return values.GroupBy(x => x)
            .Where(x => x.Count() > 1)
            .Sum(x => x.Count() - 1);
    }

    /// <summary>
    /// The values are materialised once so that Min and Max do not enumerate the source twice.
    /// </summary>
    private static string FormatRange(IEnumerable<int> values)
    {
        var items = values.ToArray();
        return items.Length == 0 ? "n/a" : $"{items.Min()} to {items.Max()}";
    }

    /// <summary>
    /// Keeps only the two fields the summary uses from each TDBTactic row.
    /// </summary>
    private sealed class TacticRow
    {
        public int Id { get; init; }
        public int DigimonId { get; init; }
    }

    /// <summary>
    /// Positive referenced ids from all scanned files, used for the distinct counts and for the
    /// database comparison.
    /// </summary>
    private sealed record TacticsReferences(HashSet<int> DigimonIds, HashSet<int> ItemIds);
}
