/*
 * Reads a ride XML file whose root is RideTable into two flat lists, one of Ride rows and one of
 * their nested OpenInfo rows. Any missing or unparsable field throws with a row-numbered message.
 * The lists are then reduced to a RideProfileSummary of counts, ranges and distinct values.
 * ValidateXml summarizes the file alone. AssessDatabase also loads the DigimonBaseInfo types and
 * ItemInfo ids from SQL Server and counts the file's distinct ids missing from them. Both call
 * LoadPackage first, so a malformed file fails before any connection is opened.
 */
using System.Data;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public static class RideProfileInspector
{
    /// <summary>
    /// The two missing counts are passed as zero here, so in this path they mean "not checked"
    /// rather than "all found".
    /// </summary>
    public static RideProfileSummary ValidateXml(string rideXmlPath)
    {
        RidePackage package = LoadPackage(rideXmlPath);
        return BuildSummary(package, missingDigimonBaseInfoCount: 0, missingItemInfoCount: 0);
    }

    /// <summary>
    /// The connection is disposed when the method returns, including when a query or conversion
    /// throws.
    /// </summary>
    public static RideProfileSummary AssessDatabase(string connectionString, string rideXmlPath)
    {
        RidePackage package = LoadPackage(rideXmlPath);
        using SqlConnection connection = new(connectionString);
        connection.Open();

        // Each table is read in full into a set, so every lookup below is a hash check rather than
        // a query per id.
        HashSet<uint> digimonTypes = ReadUIntSet(connection, "SELECT [Type] FROM [Asset].[DigimonBaseInfo];");
        HashSet<uint> itemIds = ReadUIntSet(connection, "SELECT [ItemId] FROM [Asset].[ItemInfo];");

        // Counts distinct ids, not rows: two Ride rows with id 5 absent from the table add one,
        // not two.
        int missingDigimonBaseInfoCount = package.Rides
            .Select(x => x.DigimonId)
            .Distinct()
            .Count(x => !digimonTypes.Contains(x));
        // ItemType 0 marks an empty slot and is excluded, so empty slots never count as missing
        // items.
        int missingItemInfoCount = package.OpenInfos
            .Where(x => x.ItemType != 0)
            .Select(x => x.ItemType)
            .Distinct()
            .Count(x => !itemIds.Contains(x));

        return BuildSummary(package, missingDigimonBaseInfoCount, missingItemInfoCount);
    }

    /// <summary>
    /// Slots are classified by ItemType and NeedCount. (0,0) is empty. (0,3) and (7,0) are invalid,
    /// as is (7,-1). (7,2) is neither. NeedCountRange considers only slots with an item.
    /// </summary>
    private static RideProfileSummary BuildSummary(RidePackage package, int missingDigimonBaseInfoCount, int missingItemInfoCount)
    {
        return new RideProfileSummary
        {
            RideCount = package.Rides.Count,
            DistinctDigimonCount = package.Rides.Select(x => x.DigimonId).Distinct().Count(),
            DuplicateDigimonIdCount = CountDuplicates(package.Rides.Select(x => x.DigimonId)),
            OpenInfoCount = package.OpenInfos.Count,
            EmptyOpenInfoSlotCount = package.OpenInfos.Count(x => x.ItemType == 0 && x.NeedCount == 0),
            InvalidOpenInfoSlotCount = package.OpenInfos.Count(x => (x.ItemType == 0 && x.NeedCount != 0) || (x.ItemType != 0 && x.NeedCount <= 0)),
            DistinctOpenItemCount = package.OpenInfos.Where(x => x.ItemType != 0).Select(x => x.ItemType).Distinct().Count(),
            MissingDigimonBaseInfoCount = missingDigimonBaseInfoCount,
            MissingItemInfoCount = missingItemInfoCount,
            DigimonIdRange = FormatRange(package.Rides.Select(x => x.DigimonId)),
            ChangeRideValues = FormatDistinct(package.Rides.Select(x => x.ChangeRide)),
            RideTypes = FormatDistinct(package.Rides.Select(x => x.RideType)),
            MoveSpeedRange = FormatRange(package.Rides.Select(x => x.MoveSpeed)),
            AnimationRateRange = FormatRange(package.Rides.Select(x => x.AnimationRateRun)),
            NeedCountRange = FormatRange(package.OpenInfos.Where(x => x.ItemType != 0).Select(x => x.NeedCount))
        };
    }

    /// <summary>
    /// Rows are numbered from 1 in document order for error messages. Only direct children named
    /// Ride and OpenInfo are read. Each open-info row copies its parent's DigimonId so it can be
    /// checked without the parent.
    /// </summary>
    private static RidePackage LoadPackage(string rideXmlPath)
    {
        XElement root = LoadRequiredRoot(rideXmlPath, "RideTable");
        List<RideRow> rides = new();
        List<RideOpenInfoRow> openInfos = new();

        int rideIndex = 0;
        foreach (XElement rideNode in root.Elements("Ride"))
        {
            rideIndex++;
            string rideContext = $"Ride row {rideIndex}";

            RideRow ride = new()
            {
                DigimonId = ReadRequiredUInt(rideNode, "s_dwDigimonID", rideContext),
                ChangeRide = ReadRequiredUInt(rideNode, "s_dwChangeRide", rideContext),
                MoveSpeed = ReadRequiredDecimal(rideNode, "s_fMoveSpeed", rideContext),
                RideType = ReadRequiredInt(rideNode, "s_nRideType", rideContext),
                AnimationRateRun = ReadRequiredDecimal(rideNode, "s_fAniRate_Run", rideContext)
            };

            // The comment value is discarded; the call only requires the element to exist.
            ReadRequiredString(rideNode, "s_szComment", rideContext);

            // This check runs after all five fields are parsed, so a missing or malformed field is
            // reported before a zero id.
            if (ride.DigimonId == 0)
            {
                throw new InvalidOperationException($"{rideContext} has invalid s_dwDigimonID value: '0'.");
            }

            // The s_OpenInfo element must exist but may hold no OpenInfo rows, which gives the
            // ride no slots.
            XElement openInfoNode = rideNode.Element("s_OpenInfo")
                ?? throw new InvalidOperationException($"{rideContext} is missing required <s_OpenInfo> node.");

            int openInfoIndex = 0;
            foreach (XElement openInfoRow in openInfoNode.Elements("OpenInfo"))
            {
                openInfoIndex++;
                string openInfoContext = $"{rideContext} OpenInfo row {openInfoIndex}";
                openInfos.Add(new RideOpenInfoRow
                {
                    DigimonId = ride.DigimonId,
                    ItemType = ReadRequiredUInt(openInfoRow, "s_nItemType_S", openInfoContext),
                    NeedCount = ReadRequiredInt(openInfoRow, "s_nNeedCount", openInfoContext)
                });
            }

            rides.Add(ride);
        }

        // The message names Ride.xml whatever path was passed in.
        if (rides.Count == 0)
        {
            throw new InvalidOperationException("Ride.xml does not contain any <Ride> rows.");
        }

        return new RidePackage(rides, openInfos);
    }

    /// <summary>
    /// The root's local name is compared ordinally, so the check is case-sensitive and ignores any
    /// namespace. Parse errors from XDocument.Load propagate unchanged.
    /// </summary>
    private static XElement LoadRequiredRoot(string xmlPath, string expectedRootName)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException($"{Path.GetFileName(xmlPath)} not found.", xmlPath);
        }

        XDocument document = XDocument.Load(xmlPath);
        XElement root = document.Root ?? throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} is missing a root node.");
        if (!string.Equals(root.Name.LocalName, expectedRootName, StringComparison.Ordinal))
        {
            throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} root node must be <{expectedRootName}>.");
        }

        return root;
    }

    /// <summary>
    /// Reads the first child with the given name. NumberStyles.Integer allows surrounding
    /// whitespace and a leading sign but no decimal point or thousands separator.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        XElement element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private static uint ReadRequiredUInt(XElement parent, string elementName, string recordContext)
    {
        XElement element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        // A negative value or one above uint.MaxValue fails parsing and is reported as invalid.
        if (!uint.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid unsigned integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private static decimal ReadRequiredDecimal(XElement parent, string elementName, string recordContext)
    {
        XElement element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        // NumberStyles.Float accepts a decimal point and an exponent, so "1e2" parses as 100, but
        // a comma separator is rejected.
        if (!decimal.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid decimal value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// An element with no text yields an empty string rather than an error.
    /// </summary>
    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        XElement element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        return element.Value;
    }

    /// <summary>
    /// Only the first column of each row is used. Convert.ToUInt32 throws on a negative, oversized
    /// or null value, which aborts the whole assessment.
    /// </summary>
    private static HashSet<uint> ReadUIntSet(SqlConnection connection, string sql)
    {
        using SqlCommand command = new(sql, connection);
        using SqlDataReader reader = command.ExecuteReader();
        HashSet<uint> values = new();
        while (reader.Read())
        {
            values.Add(Convert.ToUInt32(reader.GetValue(0), CultureInfo.InvariantCulture));
        }

        return values;
    }

    /// <summary>
    /// Counts extra occurrences beyond the first: {3,3,3,4,4,5} gives 2 + 1 = 3.
    /// </summary>
    private static int CountDuplicates(IEnumerable<uint> values)
    {
        return values
            .GroupBy(x => x)
            .Where(x => x.Count() > 1)
            .Sum(x => x.Count() - 1);
    }

    /// <summary>
    /// Gives "n/a" for no values, otherwise "min to max", e.g. {4,1,9} becomes "1 to 9".
    /// </summary>
    private static string FormatRange(IEnumerable<int> values)
    {
        int[] array = values.ToArray();
        return array.Length == 0 ? "n/a" : $"{array.Min()} to {array.Max()}";
    }

    private static string FormatRange(IEnumerable<uint> values)
    {
        uint[] array = values.ToArray();
        return array.Length == 0 ? "n/a" : $"{array.Min()} to {array.Max()}";
    }

    /// <summary>
    /// The "0.###" format drops trailing zeros and rounds to three places, so 2.50 gives "2.5" and
    /// 0.12345 gives "0.123".
    /// </summary>
    private static string FormatRange(IEnumerable<decimal> values)
    {
        decimal[] array = values.ToArray();
        return array.Length == 0
            ? "n/a"
            : $"{array.Min().ToString("0.###", CultureInfo.InvariantCulture)} to {array.Max().ToString("0.###", CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// Values are deduplicated and sorted ascending, so {3,1,3} becomes "1, 3".
    /// </summary>
    private static string FormatDistinct(IEnumerable<int> values)
    {
        int[] array = values.Distinct().OrderBy(x => x).ToArray();
        return array.Length == 0 ? "n/a" : string.Join(", ", array);
    }

    private static string FormatDistinct(IEnumerable<uint> values)
    {
        uint[] array = values.Distinct().OrderBy(x => x).ToArray();
        return array.Length == 0 ? "n/a" : string.Join(", ", array);
    }

    /// <summary>
    /// Holds both flat lists; the open-info rows are linked to rides only through their copied
    /// DigimonId.
    /// </summary>
    private sealed record RidePackage(
        List<RideRow> Rides,
        List<RideOpenInfoRow> OpenInfos);

    private sealed class RideRow
    {
        public uint DigimonId { get; init; }
        public uint ChangeRide { get; init; }
        public decimal MoveSpeed { get; init; }
        public int RideType { get; init; }
        public decimal AnimationRateRun { get; init; }
    }

    /// <summary>
    /// One slot under a ride; ItemType 0 with NeedCount 0 is treated as empty by BuildSummary.
    /// </summary>
    private sealed class RideOpenInfoRow
    {
        public uint DigimonId { get; init; }
        public uint ItemType { get; init; }
        public int NeedCount { get; init; }
    }
}
