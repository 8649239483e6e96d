/*
 * Checks that a MasterCard XML package is complete and well formed, and reports counts of what it
 * holds. ValidatePackage uses the directory of MasterCards.xml to find seven sibling files and
 * runs one validator per file. Each validator loads its file through LoadRequiredRoot, walks its
 * row elements, and reads every required field through ReadRequiredInt or ReadRequiredString. The
 * first missing file, wrong root, missing field, bad integer or empty string ends the whole check
 * with an exception that names the file and the 1-based row. Results from all files are gathered
 * into one MasterCardProfileSummary, along with counts of duplicate ids.
 */
using System.Globalization;
using System.Xml.Linq;

namespace XmlTool.Importers;

public static class MasterCardProfileInspector
{
    /// <summary>
    /// Validators run in a fixed order: MasterCards, Leaders, LeaderAbilities and MasterFilters in
    /// the statements, then Attributes, DigimonImgPaths, Elementals and PlatePaths in the order of
    /// the initializer's members. When a package has several faults, the exception comes from the
    /// first file in that order. A summary is returned only if every file passes.
    /// </summary>
    public static MasterCardProfileSummary ValidatePackage(string masterCardsXmlPath)
    {
        // A bare file name gives an empty directory, which Path.Combine resolves against the
        // working directory; a null result, such as for a root path, is rejected here.
        var packageDirectory = Path.GetDirectoryName(masterCardsXmlPath)
            ?? throw new InvalidOperationException("MasterCard package path does not have a directory.");

        // MasterCards.xml is not passed through RequiredPath; LoadRequiredRoot does its existence
        // check instead.
        var masterCardIds = ValidateMasterCards(masterCardsXmlPath, out var gradeCount);
        var leaderIds = ValidateLeaders(RequiredPath(packageDirectory, "Leaders.xml"));
        var leaderAbilityTermCount = ValidateLeaderAbilities(RequiredPath(packageDirectory, "LeaderAbilities.xml"), out var leaderAbilityCount);
        var masterFilterIds = ValidateMasterFilters(RequiredPath(packageDirectory, "MasterFilters.xml"));

        // DistinctSealItemCount counts distinct seal items, not rows: seal items [5, 5, 7] give
        // MasterFilterCount 3 but DistinctSealItemCount 2.
        return new MasterCardProfileSummary
        {
            AttributeCount = ValidateTypedPathTable(RequiredPath(packageDirectory, "Attributes.xml"), "Attributes", "Attribute"),
            DigimonImagePathCount = ValidateDigimonImagePaths(RequiredPath(packageDirectory, "DigimonImgPaths.xml")),
            ElementalCount = ValidateTypedPathTable(RequiredPath(packageDirectory, "Elementals.xml"), "Elementals", "Elemental"),
            LeaderAbilityCount = leaderAbilityCount,
            LeaderAbilityTermCount = leaderAbilityTermCount,
            LeaderCount = leaderIds.Count,
            MasterCardCount = masterCardIds.Count,
            MasterCardGradeCount = gradeCount,
            MasterFilterCount = masterFilterIds.Count,
            PlatePathCount = ValidatePlatePaths(RequiredPath(packageDirectory, "PlatePaths.xml")),
            DuplicateCardIdCount = CountDuplicates(masterCardIds),
            DuplicateLeaderIdCount = CountDuplicates(leaderIds),
            DistinctSealItemCount = masterFilterIds.Distinct().Count()
        };
    }

    /// <summary>
    /// Returns card ids in file order with duplicates kept, because duplicates are counted by the
    /// caller rather than rejected. Since each card must have exactly six grades, gradeCount is
    /// always six times the card count, so 4 cards give 24.
    /// </summary>
    private static List<int> ValidateMasterCards(string xmlPath, out int gradeCount)
    {
        var root = LoadRequiredRoot(xmlPath, "MasterCards");
        var ids = new List<int>();
        gradeCount = 0;
        // Only MasterCard children are counted, so the row number is the position among those
        // elements; other children of the root are skipped.
        var recordNumber = 0;

        foreach (var record in root.Elements("MasterCard"))
        {
            recordNumber++;
            var context = $"MasterCards row {recordNumber}";
            var id = ReadRequiredInt(record, "Id", context);
            // These fields are read only to prove they exist and parse; their values are thrown
            // away.
            ReadRequiredString(record, "Name", context);
            ReadRequiredInt(record, "DigimonId", context);
            ReadRequiredInt(record, "Icon", context);
            ReadRequiredInt(record, "Leader", context);
            ReadRequiredInt(record, "Scale", context);

            var gradeInfos = record.Element("GradeInfos")
                ?? throw new InvalidOperationException($"{context} is missing required <GradeInfos> node.");
            var grades = gradeInfos.Elements("GradeInfo").ToList();
            // Five or seven grades both fail here, before any grade field is read.
            if (grades.Count != 6)
            {
                throw new InvalidOperationException($"{context} must contain exactly 6 <GradeInfo> rows, but contains {grades.Count}.");
            }

            var gradeNumber = 0;
            foreach (var grade in grades)
            {
                gradeNumber++;
                var gradeContext = $"{context} grade {gradeNumber}";
                ReadRequiredInt(grade, "ItemId", gradeContext);
                ReadRequiredInt(grade, "Icon", gradeContext);
                ReadRequiredInt(grade, "Max", gradeContext);
                ReadRequiredInt(grade, "IdentityQuantity", gradeContext);
                ReadRequiredInt(grade, "Effect1", gradeContext);
                ReadRequiredInt(grade, "Effect1Value", gradeContext);
                ReadRequiredInt(grade, "Effect2", gradeContext);
                ReadRequiredInt(grade, "Effect2Value", gradeContext);
            }

            ids.Add(id);
            gradeCount += grades.Count;
        }

        // A root with no MasterCard children is rejected, so the returned list is never empty.
        if (ids.Count == 0)
        {
            throw new InvalidOperationException("MasterCards.xml does not contain any <MasterCard> rows.");
        }

        return ids;
    }

    /// <summary>
    /// Each leader must have eleven integer fields. Ids are returned with duplicates kept, so
    /// CountDuplicates can count them.
    /// </summary>
    private static List<int> ValidateLeaders(string xmlPath)
    {
        var root = LoadRequiredRoot(xmlPath, "Leaders");
        var ids = new List<int>();
        var recordNumber = 0;

        foreach (var record in root.Elements("Leader"))
        {
            recordNumber++;
            var context = $"Leaders row {recordNumber}";
            var id = ReadRequiredInt(record, "Id", context);
            ReadRequiredInt(record, "DigimonId", context);
            ReadRequiredInt(record, "PetId", context);
            ReadRequiredInt(record, "Ani1", context);
            ReadRequiredInt(record, "Ani2", context);
            ReadRequiredInt(record, "Special1", context);
            ReadRequiredInt(record, "Special2", context);
            ReadRequiredInt(record, "Ability1", context);
            ReadRequiredInt(record, "Ability2", context);
            ReadRequiredInt(record, "Ability3", context);
            ReadRequiredInt(record, "Ability4", context);
            ids.Add(id);
        }

        if (ids.Count == 0)
        {
            throw new InvalidOperationException("Leaders.xml does not contain any <Leader> rows.");
        }

        return ids;
    }

    /// <summary>
    /// Returns the total number of terms and passes the ability count out; the count also serves as
    /// the 1-based row number in messages. Each ability must have exactly three terms, so 10
    /// abilities give 30 terms.
    /// </summary>
    private static int ValidateLeaderAbilities(string xmlPath, out int leaderAbilityCount)
    {
        var root = LoadRequiredRoot(xmlPath, "LeaderAbilities");
        var termCount = 0;
        leaderAbilityCount = 0;

        foreach (var record in root.Elements("LeaderAbility"))
        {
            leaderAbilityCount++;
            var context = $"LeaderAbilities row {leaderAbilityCount}";
            ReadRequiredInt(record, "Id", context);

            var terms = record.Element("Terms")
                ?? throw new InvalidOperationException($"{context} is missing required <Terms> node.");
            var termRows = terms.Elements("Term").ToList();
            if (termRows.Count != 3)
            {
                throw new InvalidOperationException($"{context} must contain exactly 3 <Term> rows, but contains {termRows.Count}.");
            }

            var termNumber = 0;
            foreach (var term in termRows)
            {
                termNumber++;
                var termContext = $"{context} term {termNumber}";
                ReadRequiredInt(term, "TermId", termContext);
                ReadRequiredInt(term, "TermValue", termContext);
                ReadRequiredInt(term, "Effect", termContext);
            }

            termCount += termRows.Count;
        }

        if (leaderAbilityCount == 0)
        {
            throw new InvalidOperationException("LeaderAbilities.xml does not contain any <LeaderAbility> rows.");
        }

        return termCount;
    }

    /// <summary>
    /// Returns the SealItemId of each row rather than any row id. Duplicates are kept so the caller
    /// can report both the row count and the distinct seal item count.
    /// </summary>
    private static List<int> ValidateMasterFilters(string xmlPath)
    {
        var root = LoadRequiredRoot(xmlPath, "MasterFilters");
        var sealItemIds = new List<int>();
        var recordNumber = 0;

        foreach (var record in root.Elements("MasterFilter"))
        {
            recordNumber++;
            var context = $"MasterFilters row {recordNumber}";
            ReadRequiredInt(record, "MapGroupId", context);
            ReadRequiredInt(record, "MapAreaId", context);
            sealItemIds.Add(ReadRequiredInt(record, "SealItemId", context));
        }

        if (sealItemIds.Count == 0)
        {
            throw new InvalidOperationException("MasterFilters.xml does not contain any <MasterFilter> rows.");
        }

        return sealItemIds;
    }

    /// <summary>
    /// Each row needs an integer DigimonId and a non-empty ImagePath; returns the row count.
    /// </summary>
    private static int ValidateDigimonImagePaths(string xmlPath)
    {
        var root = LoadRequiredRoot(xmlPath, "DigimonImgPaths");
        var count = 0;
        foreach (var record in root.Elements("DigimonImgPath"))
        {
            count++;
            var context = $"DigimonImgPaths row {count}";
            ReadRequiredInt(record, "DigimonId", context);
            ReadRequiredString(record, "ImagePath", context);
        }

        if (count == 0)
        {
            throw new InvalidOperationException("DigimonImgPaths.xml does not contain any <DigimonImgPath> rows.");
        }

        return count;
    }

    /// <summary>
    /// Each row needs an integer Id and three non-empty strings; returns the row count.
    /// </summary>
    private static int ValidatePlatePaths(string xmlPath)
    {
        var root = LoadRequiredRoot(xmlPath, "PlatePaths");
        var count = 0;
        foreach (var record in root.Elements("PlatePath"))
        {
            count++;
            var context = $"PlatePaths row {count}";
            ReadRequiredInt(record, "Id", context);
            ReadRequiredString(record, "Name", context);
            ReadRequiredString(record, "NifFilePath", context);
            ReadRequiredString(record, "GradeBackImagePath", context);
        }

        if (count == 0)
        {
            throw new InvalidOperationException("PlatePaths.xml does not contain any <PlatePath> rows.");
        }

        return count;
    }

    /// <summary>
    /// Shared by Attributes.xml and Elementals.xml, whose rows have the same Type and FilePath
    /// layout. rootName is both the expected root and the label in row messages, while the
    /// empty-table message uses the file name.
    /// </summary>
    private static int ValidateTypedPathTable(string xmlPath, string rootName, string rowName)
    {
        var root = LoadRequiredRoot(xmlPath, rootName);
        var count = 0;
        foreach (var record in root.Elements(rowName))
        {
            count++;
            var context = $"{rootName} row {count}";
            ReadRequiredInt(record, "Type", context);
            ReadRequiredString(record, "FilePath", context);
        }

        if (count == 0)
        {
            throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} does not contain any <{rowName}> rows.");
        }

        return count;
    }

    /// <summary>
    /// A malformed document makes XDocument.Load throw its own exception, which is not wrapped. The
    /// root name is compared by local name with ordinal rules, so its case must match exactly.
    /// </summary>
    private static XElement LoadRequiredRoot(string xmlPath, string expectedRootName)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException($"{Path.GetFileName(xmlPath)} not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root
            ?? throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} is missing a root node.");
        if (!string.Equals(root.Name.LocalName, expectedRootName, StringComparison.Ordinal))
        {
            throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} root node must be <{expectedRootName}>.");
        }

        return root;
    }

    /// <summary>
    /// Checks up front so a missing sibling is reported as absent from the package before any file
    /// is parsed.
    /// </summary>
    private static string RequiredPath(string packageDirectory, string fileName)
    {
        var path = Path.Combine(packageDirectory, fileName);
        if (!File.Exists(path))
        {
            throw new FileNotFoundException($"{fileName} not found in MasterCard package.", path);
        }

        return path;
    }

    /// <summary>
    /// Reads only the first child with this name, and its Value joins all descendant text.
    /// NumberStyles.Integer with the invariant culture allows surrounding whitespace and a leading
    /// sign, so " -3 " gives -3, but "1,000", "1.0" and values outside Int32 fail.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Only a zero-length value is rejected, so an empty element such as &lt;Name/&gt; fails. A
    /// whitespace-only value such as " " passes and is returned untrimmed.
    /// </summary>
    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        var value = element.Value;
        if (value.Length == 0)
        {
            throw new InvalidOperationException($"{recordContext} has empty required value in '{elementName}'.");
        }

        return value;
    }

    /// <summary>
    /// Counts surplus occurrences rather than duplicated values: [1, 1, 1, 2, 2, 3] gives 2 for the
    /// 1s plus 1 for the 2s, 3 in total. Returns zero when all values are distinct or the input is
    /// empty.
    /// </summary>
    private static int CountDuplicates(IEnumerable<int> values)
    {
        return values
            .GroupBy(x => x)
            .Where(x => x.Count() > 1)
            .Sum(x => x.Count() - 1);
    }
}
