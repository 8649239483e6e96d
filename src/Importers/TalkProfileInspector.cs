/*
 * Validates a talk data package by loading five XML tables, one after another, from the folder
 * that holds the given TalkDigimon file, and turns them into a single summary of counts, duplicate
 * ids, over-length strings, id ranges and distinct type values. Each loader checks the root
 * element's name, walks its row elements, reads required fields through shared helpers, and adds
 * up text fields that are too long. Any missing file, missing field, bad number or empty table
 * throws at once, so the tables after it are never read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace XmlTool.Importers;

public static class TalkProfileInspector
{
    /// <summary>
    /// Fixed field sizes in characters; CountTooLong treats a string as fitting only when it is at
    /// least one character shorter than its size.
    /// </summary>
    private const int TalkDigimonLen = 100;
    private const int EventTalkLen = 200;
    private const int TalkMessageTitleLen = 16;
    private const int TalkMessageBodyLen = 256;
    private const int TalkTipLen = 200;

    public static TalkProfileSummary ValidatePackage(string talkDigimonXmlPath)
    {
        // Path.GetDirectoryName returns null for a root path or null input, which is turned into
        // an explicit error here.
        var packageDirectory = Path.GetDirectoryName(talkDigimonXmlPath)
            ?? throw new InvalidOperationException("Talk package path does not have a directory.");

        // The TalkDigimon path is not passed through RequiredPath; LoadRequiredRoot's own
        // existence check covers it.
        var digimon = LoadDigimonTalkRows(talkDigimonXmlPath, out var digimonLong);
        var eventTalks = LoadEventTalkRows(RequiredPath(packageDirectory, "TalkEvent.xml"), out var eventLong);
        var messages = LoadMessageTalkRows(RequiredPath(packageDirectory, "TalkMessage.xml"), out var messageLong);
        // TalkTip.xml goes through the generic tip loader, which takes its root, row and text
        // element names as arguments.
        var tips = LoadTipRows(RequiredPath(packageDirectory, "TalkTip.xml"), "TalkTipArray", "TalkTip", "s_szTip", out var tipLong);
        var loadingTips = LoadLoadingTipRows(RequiredPath(packageDirectory, "TalkLoadingTip.xml"), out var loadingLong);

        // Every list here is non-empty, because each loader throws otherwise, so FormatRange and
        // FormatDistinct never return "n/a" on this path.
        return new TalkProfileSummary
        {
            DigimonTalkCount = digimon.Count,
            EventTalkCount = eventTalks.Count,
            MessageTalkCount = messages.Count,
            TipCount = tips.Count,
            LoadingTipCount = loadingTips.Count,
            DuplicateDigimonTalkIdCount = CountDuplicates(digimon.Select(x => x.Id)),
            DuplicateEventTalkIdCount = CountDuplicates(eventTalks.Select(x => x.Id)),
            DuplicateMessageTalkIdCount = CountDuplicates(messages.Select(x => x.Id)),
            DuplicateTipIdCount = CountDuplicates(tips.Select(x => x.Id)),
            DuplicateLoadingTipIdCount = CountDuplicates(loadingTips.Select(x => x.Id)),
            LongStringCount = digimonLong + eventLong + messageLong + tipLong + loadingLong,
            DigimonTalkIdRange = FormatRange(digimon.Select(x => x.Id)),
            EventTalkIdRange = FormatRange(eventTalks.Select(x => x.Id)),
            MessageTalkIdRange = FormatRange(messages.Select(x => x.Id)),
            TipIdRange = FormatRange(tips.Select(x => x.Id)),
            LoadingTipIdRange = FormatRange(loadingTips.Select(x => x.Id)),
            DigimonTalkTypes = FormatDistinct(digimon.Select(x => x.Type)),
            MessageTypes = FormatDistinct(messages.Select(x => x.MessageType)),
            MessageButtonTypes = FormatDistinct(messages.Select(x => x.ButtonType)),
            LoadingTipLevelRange = FormatRange(loadingTips.Select(x => x.Level)),
        };
    }

    /// <summary>
    /// Reads the TalkDigimon rows and counts both text fields against the same size, so one row can
    /// add 0, 1 or 2 to longStringCount.
    /// </summary>
    private static List<DigimonTalkRow> LoadDigimonTalkRows(string xmlPath, out int longStringCount)
    {
        var root = LoadRequiredRoot(xmlPath, "TalkDigimonArray");
        var rows = new List<DigimonTalkRow>();
        longStringCount = 0;
        var index = 0;

        foreach (var element in root.Elements("TalkDigimon"))
        {
            // The row number starts at 1 and counts only matching row elements; it is used only in
            // error messages.
            index++;
            var context = $"TalkDigimon row {index}";
            var text = ReadRequiredString(element, "s_szText", context);
            var list = ReadRequiredString(element, "s_szList", context);
            // Strings are measured before the numeric fields are parsed, but a parse failure still
            // throws, so the count is only returned for fully valid tables.
            longStringCount += CountTooLong(text, TalkDigimonLen) + CountTooLong(list, TalkDigimonLen);
            rows.Add(new DigimonTalkRow
            {
                Id = ReadRequiredUInt(element, "Id", context),
                Param = ReadRequiredUInt(element, "s_dwParam", context),
                Type = ReadRequiredInt(element, "s_nType", context),
            });
        }

        if (rows.Count == 0)
        {
            throw new InvalidOperationException("TalkDigimon.xml does not contain any <TalkDigimon> rows.");
        }

        return rows;
    }

    private static List<EventTalkRow> LoadEventTalkRows(string xmlPath, out int longStringCount)
    {
        var root = LoadRequiredRoot(xmlPath, "TalkEventArray");
        var rows = new List<EventTalkRow>();
        longStringCount = 0;
        var index = 0;

        foreach (var element in root.Elements("TalkEvent"))
        {
            index++;
            var context = $"TalkEvent row {index}";
            var text = ReadRequiredString(element, "s_szText", context);
            longStringCount += CountTooLong(text, EventTalkLen);
            rows.Add(new EventTalkRow
            {
                Id = ReadRequiredUInt(element, "Id", context),
                TalkNum = ReadRequiredUInt(element, "s_dwTalkNum", context),
            });
        }

        if (rows.Count == 0)
        {
            throw new InvalidOperationException("TalkEvent.xml does not contain any <TalkEvent> rows.");
        }

        return rows;
    }

    private static List<MessageTalkRow> LoadMessageTalkRows(string xmlPath, out int longStringCount)
    {
        var root = LoadRequiredRoot(xmlPath, "TalkMessageArray");
        var rows = new List<MessageTalkRow>();
        longStringCount = 0;
        var index = 0;

        foreach (var element in root.Elements("TalkMessage"))
        {
            index++;
            var context = $"TalkMessage row {index}";
            var title = ReadRequiredString(element, "s_TitleName", context);
            var body = ReadRequiredString(element, "s_Message", context);
            // The title and body have different limits: a 16-character title counts as too long,
            // while a body may reach 255 characters.
            longStringCount += CountTooLong(title, TalkMessageTitleLen) + CountTooLong(body, TalkMessageBodyLen);
            rows.Add(new MessageTalkRow
            {
                Id = ReadRequiredUInt(element, "s_dwID", context),
                MessageType = ReadRequiredInt(element, "s_MsgType", context),
                ButtonType = ReadRequiredInt(element, "s_Type", context),
                LinkId = ReadRequiredUInt(element, "s_dwLinkID", context),
            });
        }

        if (rows.Count == 0)
        {
            throw new InvalidOperationException("TalkMessage.xml does not contain any <TalkMessage> rows.");
        }

        return rows;
    }

    /// <summary>
    /// Shared loader for a table whose rows carry only an Id and one text field; the element names
    /// come from the caller.
    /// </summary>
    private static List<TipRow> LoadTipRows(
        string xmlPath,
        string rootName,
        string rowName,
        string textFieldName,
        out int longStringCount)
    {
        var root = LoadRequiredRoot(xmlPath, rootName);
        var rows = new List<TipRow>();
        longStringCount = 0;
        var index = 0;

        foreach (var element in root.Elements(rowName))
        {
            index++;
            var context = $"{rowName} row {index}";
            var text = ReadRequiredString(element, textFieldName, context);
            longStringCount += CountTooLong(text, TalkTipLen);
            rows.Add(new TipRow
            {
                Id = ReadRequiredUInt(element, "Id", context),
            });
        }

        if (rows.Count == 0)
        {
            // The error names the file from its path, so it stays correct for whichever table is
            // passed in.
            throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} does not contain any <{rowName}> rows.");
        }

        return rows;
    }

    private static List<LoadingTipRow> LoadLoadingTipRows(string xmlPath, out int longStringCount)
    {
        var root = LoadRequiredRoot(xmlPath, "TalkLoadingTipArray");
        var rows = new List<LoadingTipRow>();
        longStringCount = 0;
        var index = 0;

        foreach (var element in root.Elements("TalkLoadingTip"))
        {
            index++;
            var context = $"TalkLoadingTip row {index}";
            var text = ReadRequiredString(element, "s_szLoadingTip", context);
            longStringCount += CountTooLong(text, TalkTipLen);
            rows.Add(new LoadingTipRow
            {
                Id = ReadRequiredUInt(element, "Id", context),
                Level = ReadRequiredInt(element, "s_nLevel", context),
            });
        }

        if (rows.Count == 0)
        {
            throw new InvalidOperationException("TalkLoadingTip.xml does not contain any <TalkLoadingTip> rows.");
        }

        return rows;
    }

    /// <summary>
    /// Builds the path to a sibling file in the package folder and fails with FileNotFoundException
    /// if it does not exist, before anything is parsed.
    /// </summary>
    private static string RequiredPath(string packageDirectory, string fileName)
    {
        var path = Path.Combine(packageDirectory, fileName);
        if (!File.Exists(path))
        {
            throw new FileNotFoundException($"{fileName} not found.", path);
        }

        return path;
    }

    /// <summary>
    /// Loads the whole document and requires that the root's local name matches exactly, using an
    /// ordinal comparison that ignores the namespace, so a root with different letter case is
    /// rejected.
    /// </summary>
    private static XElement LoadRequiredRoot(string xmlPath, string expectedRootName)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException($"{Path.GetFileName(xmlPath)} not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root ?? throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} is missing a root node.");
        if (!string.Equals(root.Name.LocalName, expectedRootName, StringComparison.Ordinal))
        {
            throw new InvalidOperationException($"{Path.GetFileName(xmlPath)} root node must be <{expectedRootName}>.");
        }

        return root;
    }

    private static uint ReadRequiredUInt(XElement parent, string elementName, string recordContext)
    {
        // Element returns only the first direct child with that name; later duplicates of the same
        // field are ignored.
        var element = parent.Element(elementName);
        if (element is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // NumberStyles.Integer allows surrounding whitespace and a sign, so " +7 " parses; "-1"
        // and values above 4294967295 fail and throw with the raw text in the message.
        if (!uint.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid unsigned integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // Same rules as the unsigned reader but within the Int32 range, so negative values are
        // accepted here.
        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element is null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        // An empty element yields "" rather than throwing, and Value joins the text of all nested
        // elements.
        return element.Value;
    }

    private static int CountTooLong(string value, int fixedCharLength)
    {
        // A value counts when Length >= fixedCharLength, so with the tip size of 200, a
        // 199-character tip gives 0 and a 200-character tip gives 1.
        return value.Length > (fixedCharLength - 1) ? 1 : 0;
    }

    private static int CountDuplicates(IEnumerable<uint> values)
    {
        // Counts extra occurrences, not distinct repeated ids: for ids 1, 1, 1, 2, 2 the groups
        // give 2 + 1 = 3.
        return values
            .GroupBy(x => x)
            .Where(x => x.Count() > 1)
            .Sum(x => x.Count() - 1);
    }

    private static string FormatRange(IEnumerable<uint> values)
    {
        // The values are copied into an array so that Min and Max each read a single materialised
        // sequence and an empty input can be caught first.
        var array = values.ToArray();
        if (array.Length == 0)
        {
            return "n/a";
        }

        // Produces text such as "5 to 120" from the smallest and largest value, whatever the order
        // of the input.
        return $"{array.Min()} to {array.Max()}";
    }

    private static string FormatRange(IEnumerable<int> values)
    {
        var array = values.ToArray();
        if (array.Length == 0)
        {
            return "n/a";
        }

        return $"{array.Min()} to {array.Max()}";
    }

    private static string FormatDistinct(IEnumerable<int> values)
    {
        // Removes repeats and sorts in ascending order, so types 3, 1, 3 become "1, 3".
        var array = values.Distinct().OrderBy(x => x).ToArray();
        return array.Length == 0 ? "n/a" : string.Join(", ", array);
    }

    /// <summary>
    /// Per-row values kept after parsing; only some of them feed the summary, but every field is
    /// still required and checked.
    /// </summary>
    private sealed class DigimonTalkRow
    {
        public uint Id { get; init; }
        public uint Param { get; init; }
        public int Type { get; init; }
    }

    private sealed class EventTalkRow
    {
        public uint Id { get; init; }
        public uint TalkNum { get; init; }
    }

    private sealed class MessageTalkRow
    {
        public uint Id { get; init; }
        public int MessageType { get; init; }
        public int ButtonType { get; init; }
        public uint LinkId { get; init; }
    }

    private sealed class TipRow
    {
        public uint Id { get; init; }
    }

    private sealed class LoadingTipRow
    {
        public uint Id { get; init; }
        public int Level { get; init; }
    }
}
