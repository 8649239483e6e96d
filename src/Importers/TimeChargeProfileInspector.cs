/*
 * Validates a package of three linked charge tables and reports statistics about them. The
 * chargeItem file is given by path, and BitCode.xml and CashCode.xml are loaded from the same
 * directory. Each loader reads its direct row elements in document order and parses the required
 * numeric fields through the shared ReadRequired helpers. Structural problems throw rather than
 * being counted, such as a missing file, a wrong root, a missing or unparseable field, or a table
 * with no rows. Once all three tables have loaded, ValidatePackage derives duplicate counts,
 * unresolved cross-references and min-to-max ranges from the in-memory rows.
 */
using System.Globalization;
using System.Xml.Linq;

namespace XmlTool.Importers;

public static class TimeChargeProfileInspector
{
    /// <summary>
    /// The tables load in a fixed order (charge items, bit codes, cash codes), so when several
    /// files are broken the first exception comes from the earliest one.
    /// </summary>
    public static TimeChargeProfileSummary ValidatePackage(string chargeItemXmlPath)
    {
        // A bare file name yields an empty directory, so Path.Combine then resolves the sibling
        // files against the current working directory.
        var packageDirectory = Path.GetDirectoryName(chargeItemXmlPath)
            ?? throw new InvalidOperationException("TimeCharge package path does not have a directory.");
        var chargeItems = LoadChargeItems(chargeItemXmlPath);
        var bitCodes = LoadBitCodes(RequiredPath(packageDirectory, "BitCode.xml"));
        var cashCodes = LoadCashCodes(RequiredPath(packageDirectory, "CashCode.xml"));
        // A set makes each reference lookup constant-time, and a code that appears twice still
        // counts as known, so duplicates never inflate the missing-reference counts.
        var knownBitCodes = bitCodes.Select(x => x.BitCode).ToHashSet();
        var knownCashCodes = cashCodes.Select(x => x.CashCode).ToHashSet();
        // Need infos from every cash group are flattened into one list, so their count and ranges
        // cover the whole table rather than one group.
        var allNeedInfos = cashCodes.SelectMany(x => x.NeedInfos).ToList();

        return new TimeChargeProfileSummary
        {
            ChargeItemCount = chargeItems.Count,
            BitCodeCount = bitCodes.Count,
            CashCodeCount = cashCodes.Count,
            CashNeedInfoCount = allNeedInfos.Count,
            DuplicateChargeItemCodeCount = CountDuplicates(chargeItems.Select(x => x.ItemCode)),
            DuplicateBitCodeCount = CountDuplicates(bitCodes.Select(x => x.BitCode)),
            DuplicateCashCodeCount = CountDuplicates(cashCodes.Select(x => x.CashCode)),
            MissingBitCodeReferenceCount = chargeItems.Count(x => !knownBitCodes.Contains(x.BitCode)),
            MissingCashCodeReferenceCount = chargeItems.Count(x => !knownCashCodes.Contains(x.CashCode)),
            EmptyCashCodeGroupCount = cashCodes.Count(x => x.NeedInfos.Count == 0),
            ChargeItemCodeRange = FormatRange(chargeItems.Select(x => x.ItemCode)),
            BitCodeRange = FormatRange(bitCodes.Select(x => x.BitCode)),
            CashCodeRange = FormatRange(cashCodes.Select(x => x.CashCode)),
            KeepTimeRange = FormatRange(bitCodes.Select(x => x.KeepTime)),
            ChargeTimeRange = FormatRange(bitCodes.Select(x => x.ChargeTime)),
            KeepPriceRange = FormatRange(bitCodes.Select(x => x.KeepPrice)),
            CashNeedTimeIndexRange = FormatRange(allNeedInfos.Select(x => x.TimeIndex)),
            CashNeedCountRange = FormatRange(allNeedInfos.Select(x => x.NeedCount))
        };
    }

    private static List<ChargeItemRow> LoadChargeItems(string xmlPath)
    {
        // Rows are numbered from 1 in document order only for error messages, and child elements
        // with other names are skipped without affecting the numbering.
        var root = LoadRequiredRoot(xmlPath, "ChargeItemTable");
        var rows = new List<ChargeItemRow>();
        var rowNumber = 0;
        foreach (var element in root.Elements("ChargeItem"))
        {
            rowNumber++;
            var context = $"ChargeItem row {rowNumber}";
            rows.Add(new ChargeItemRow
            {
                ItemCode = ReadRequiredUInt(element, "ItemCode", context),
                BitCode = ReadRequiredInt(element, "nBitCode", context),
                CashCode = ReadRequiredInt(element, "nCashCode", context)
            });
        }

        // An empty table throws, which guarantees that every range except the need-info ones has
        // at least one value.
        if (rows.Count == 0)
        {
            throw new InvalidOperationException("ChargeItem.xml does not contain any <ChargeItem> rows.");
        }

        return rows;
    }

    private static List<BitCodeRow> LoadBitCodes(string xmlPath)
    {
        var root = LoadRequiredRoot(xmlPath, "BitCodeTable");
        var rows = new List<BitCodeRow>();
        var rowNumber = 0;
        foreach (var element in root.Elements("BitCode"))
        {
            rowNumber++;
            var context = $"BitCode row {rowNumber}";
            rows.Add(new BitCodeRow
            {
                BitCode = ReadRequiredInt(element, "BitCode", context),
                KeepTime = ReadRequiredInt(element, "nKeepTime", context),
                ChargeTime = ReadRequiredInt(element, "nChargeTime", context),
                KeepPrice = ReadRequiredUInt(element, "dwKeepPrice", context)
            });
        }

        if (rows.Count == 0)
        {
            throw new InvalidOperationException("BitCode.xml does not contain any <BitCode> rows.");
        }

        return rows;
    }

    private static List<CashCodeRow> LoadCashCodes(string xmlPath)
    {
        var root = LoadRequiredRoot(xmlPath, "CashCodeTable");
        var rows = new List<CashCodeRow>();
        var rowNumber = 0;
        foreach (var element in root.Elements("CashCode"))
        {
            rowNumber++;
            var context = $"CashCode row {rowNumber}";
            // The <NeedInfos> wrapper is mandatory, but it may hold zero <NeedInfo> children.
            var needInfosElement = element.Element("NeedInfos")
                ?? throw new InvalidOperationException($"{context} is missing required <NeedInfos> node.");
            var needInfos = new List<CashNeedRow>();
            var needInfoNumber = 0;
            foreach (var needInfo in needInfosElement.Elements("NeedInfo"))
            {
                needInfoNumber++;
                var needContext = $"{context} need info {needInfoNumber}";
                needInfos.Add(new CashNeedRow
                {
                    TimeIndex = ReadRequiredInt(needInfo, "nTimeIndex", needContext),
                    NeedCount = ReadRequiredInt(needInfo, "nNeedCount", needContext)
                });
            }

            // CashCode is read only after the need infos are parsed, so a bad need info is
            // reported before a missing or invalid CashCode on the same row.
            rows.Add(new CashCodeRow
            {
                CashCode = ReadRequiredInt(element, "CashCode", context),
                NeedInfos = needInfos
            });
        }

        if (rows.Count == 0)
        {
            throw new InvalidOperationException("CashCode.xml does not contain any <CashCode> rows.");
        }

        return rows;
    }

    private static string RequiredPath(string packageDirectory, string fileName)
    {
        var path = Path.Combine(packageDirectory, fileName);
        // The existence check runs before loading, so a missing sibling file is reported with its
        // own fixed name.
        if (!File.Exists(path))
        {
            throw new FileNotFoundException($"{fileName} not found.", path);
        }

        return path;
    }

    private static XElement LoadRequiredRoot(string xmlPath, string expectedRootName)
    {
        // This check repeats RequiredPath for the sibling files, but it is the only check for the
        // chargeItem path passed in by the caller.
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException($"{Path.GetFileName(xmlPath)} not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root ?? throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} is missing a root node.");
        // Only the local name is compared, so a root element in any XML namespace is accepted.
        if (root.Name.LocalName != expectedRootName)
        {
            throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} root node must be <{expectedRootName}>.");
        }

        return root;
    }

    /// <summary>
    /// Element.Value concatenates all descendant text, and NumberStyles.Integer allows surrounding
    /// whitespace and a leading sign. Negative numbers, values above uint.MaxValue and empty text
    /// all fail TryParse and throw.
    /// </summary>
    private static uint ReadRequiredUInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        if (!uint.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid unsigned integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Uses the same lookup and messages as ReadRequiredUInt, but parses a signed 32-bit value, so
    /// an input like "2147483648" throws.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName) ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Counts the occurrences beyond the first for each repeated value: for 5,5,5,7,7,9 the groups
    /// 5 and 7 contribute 2 and 1, giving 3.
    /// </summary>
    private static int CountDuplicates(IEnumerable<uint> values)
        => values.GroupBy(x => x).Where(x => x.Count() > 1).Sum(x => x.Count() - 1);

    private static int CountDuplicates(IEnumerable<int> values)
        => values.GroupBy(x => x).Where(x => x.Count() > 1).Sum(x => x.Count() - 1);

    /// <summary>
    /// The values are copied into an array so that Min and Max do not enumerate the source twice.
    /// For {3,-1,8} the result is "-1 to 8", and an empty input gives "n/a".
    /// </summary>
    private static string FormatRange(IEnumerable<uint> values)
    {
        var materialized = values.ToArray();
        return materialized.Length == 0 ? "n/a" : $"{materialized.Min()} to {materialized.Max()}";
    }

    /// <summary>
    /// Signed twin of the uint overload; in ValidatePackage only the two need-info ranges can be
    /// empty and produce "n/a".
    /// </summary>
    private static string FormatRange(IEnumerable<int> values)
    {
        var materialized = values.ToArray();
        return materialized.Length == 0 ? "n/a" : $"{materialized.Min()} to {materialized.Max()}";
    }

    private sealed class ChargeItemRow
    {
        public uint ItemCode { get; init; }
        public int BitCode { get; init; }
        public int CashCode { get; init; }
    }

    private sealed class BitCodeRow
    {
        public int BitCode { get; init; }
        public int KeepTime { get; init; }
        public int ChargeTime { get; init; }
        public uint KeepPrice { get; init; }
    }

    private sealed class CashCodeRow
    {
        public int CashCode { get; init; }
        /// <summary>
        /// Defaults to an empty list, but the loader always assigns its own list, even when that
        /// list is empty.
        /// </summary>
        public List<CashNeedRow> NeedInfos { get; init; } = [];
    }

    private sealed class CashNeedRow
    {
        public int TimeIndex { get; init; }
        public int NeedCount { get; init; }
    }
}
