/*
 * Loads an XML table of passive ability types, checks its structure, and returns counts that
 * describe it. ValidatePackage goes through the PassiveType rows in document order. It uses
 * ReadRequiredInt to read each row's Type value and requires each row to have an Entries node. The
 * first failed check throws an exception that names the row, so no summary is produced for a file
 * that fails.
 */
using System.Globalization;
using System.Xml.Linq;

namespace XmlTool.Importers;

public sealed class PassiveAbilityProfileSummary
{
    public int PassiveTypeCount { get; init; }
    public int EntryCount { get; init; }
    /// <summary>
    /// This is the number of Type values beyond their first occurrence. For example, types 3, 5, 3,
    /// 3 give 4 - 2 = 2.
    /// </summary>
    public int DuplicateTypeCount { get; init; }
    /// <summary>
    /// This holds every Type value, duplicates included, sorted in ascending order and joined with
    /// ", ".
    /// </summary>
    public string TypeIds { get; init; } = string.Empty;
}

public static class PassiveAbilityProfileInspector
{
    public static PassiveAbilityProfileSummary ValidatePackage(string passiveAbilityXmlPath)
    {
        if (!File.Exists(passiveAbilityXmlPath))
        {
            throw new FileNotFoundException("PassiveAbility.xml not found.", passiveAbilityXmlPath);
        }

        XDocument document = XDocument.Load(passiveAbilityXmlPath);
        XElement? root = document.Root;
        if (root == null || root.Name.LocalName != "PassiveAbilityTable")
        {
            throw new InvalidOperationException("PassiveAbility.xml root node must be <PassiveAbilityTable>.");
        }

        List<int> typeIds = new();
        int entryCount = 0;
        // The index is 1-based and is incremented before parsing, so error messages give the row's
        // position among PassiveType elements.
        int recordIndex = 0;

        foreach (XElement record in root.Elements("PassiveType"))
        {
            recordIndex++;
            int typeId = ReadRequiredInt(record, "Type", $"PassiveType row {recordIndex}");
            // A Type of zero or any negative value is rejected, even though it parses as an
            // integer.
            if (typeId <= 0)
            {
                throw new InvalidOperationException($"PassiveType row {recordIndex} has invalid Type value: '{typeId}'.");
            }

            XElement? entries = record.Element("Entries");
            if (entries == null)
            {
                throw new InvalidOperationException($"PassiveType row {recordIndex} is missing the <Entries> node.");
            }

            // Every child element of Entries counts, whatever its name. An empty Entries node adds
            // zero.
            entryCount += entries.Elements().Count();
            typeIds.Add(typeId);
        }

        return new PassiveAbilityProfileSummary
        {
            PassiveTypeCount = typeIds.Count,
            EntryCount = entryCount,
            DuplicateTypeCount = typeIds.Count - typeIds.Distinct().Count(),
            TypeIds = string.Join(", ", typeIds.OrderBy(x => x))
        };
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        XElement? element = parent.Element(elementName);
        if (element == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // With the invariant culture and NumberStyles.Integer, surrounding whitespace and a
        // leading sign are accepted. Thousands separators are rejected, and out-of-range values
        // make TryParse fail.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }
}
