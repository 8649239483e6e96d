/*
 * Loads a scene package made of SceneData.xml and a SceneTargets.xml file in the same directory,
 * checks every row strictly, and reduces it to a SceneProfileSummary of counts. Both public entry
 * points go through LoadPackage, which parses scenes with their nested actions and then the
 * targets, and throws on any missing node or field, unparseable number or broken row rule, so a
 * summary is built only from a package that passes every check. ValidatePackage stops there, while
 * AssessDatabase also opens a SQL Server connection and checks the package's map ids against the
 * Asset.Map table.
 */
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public static class SceneProfileInspector
{
    /// <summary>
    /// Each Action must hold exactly this many &lt;Target&gt; rows, and their Index attributes 1 to
    /// 5 map to slots 0 to 4 of TargetIds.
    /// </summary>
    private const int ExpectedActionTargetCount = 5;

    public static SceneProfileSummary ValidatePackage(string sceneDataXmlPath)
    {
        // The package is loaded and checked first, so a bad file throws before anything else
        // happens.
        var package = LoadPackage(sceneDataXmlPath);
        // No database is consulted here, so the missing-map count passed in is always zero.
        return BuildSummary(package, 0);
    }

    public static SceneProfileSummary AssessDatabase(string connectionString, string sceneDataXmlPath)
    {
        // The files are parsed and checked before the connection is opened, so an invalid package
        // fails without touching the database.
        var package = LoadPackage(sceneDataXmlPath);

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        // Every map id in the table goes into a set, which makes the membership checks below
        // constant-time.
        var assetMapIds = ReadIntSet(connection, "SELECT [MapId] FROM [Asset].[Map];");

        // Only distinct positive map ids are checked, with the same filter that DistinctMapCount
        // uses. For example, scene maps 3, 3, 7 and 0 with a table holding only 3 give a count of
        // 1, for map 7.
        var missingAssetMapCount = package.Scenes
            .Where(x => x.MapId > 0)
            .Select(x => x.MapId)
            .Distinct()
            .Count(mapId => !assetMapIds.Contains(mapId));

        return BuildSummary(package, missingAssetMapCount);
    }

    private static SceneProfileSummary BuildSummary(ScenePackage package, int missingAssetMapCount)
    {
        // The set of target uids lets each referenced id be looked up once.
        var targetUids = package.Targets.Select(x => x.Uid).ToHashSet();
        // Each action contributes its five slot ids plus its main target, zero is dropped as an
        // empty slot, and the ids are deduplicated. For example, actions with slots [4,0,0,0,0]
        // and main 4, and slots [9,0,0,0,0] and main 2, give {4, 9, 2}. If the targets file has
        // only 4 and 9, one reference is missing.
        var referencedTargetIds = package.Actions
            .SelectMany(x => x.TargetIds.Append(x.MainTargetId))
            .Where(x => x != 0)
            .Distinct()
            .ToList();

        // Min and Max throw on an empty sequence, so the Count == 0 guards make SceneIdRange read
        // "0 to 0" instead.
        return new SceneProfileSummary
        {
            SceneCount = package.Scenes.Count,
            UsedSceneCount = package.Scenes.Count(x => x.IsUsed),
            SkippableSceneCount = package.Scenes.Count(x => x.IsSkippable),
            ActionCount = package.Actions.Count,
            SceneTargetCount = package.Targets.Count,
            DistinctMapCount = package.Scenes
                .Where(x => x.MapId > 0)
                .Select(x => x.MapId)
                .Distinct()
                .Count(),
            DistinctReferencedTargetCount = referencedTargetIds.Count,
            MissingSceneTargetReferenceCount = referencedTargetIds.Count(x => !targetUids.Contains(x)),
            MissingAssetMapCount = missingAssetMapCount,
            ActionWithEffectCount = package.Actions.Count(x => !string.IsNullOrWhiteSpace(x.Effect)),
            ActionWithSoundCount = package.Actions.Count(x => !string.IsNullOrWhiteSpace(x.Sound)),
            DuplicateSceneIdCount = CountDuplicates(package.Scenes.Select(x => x.SceneId)),
            DuplicateSceneTargetUidCount = CountDuplicates(package.Targets.Select(x => x.Uid)),
            SceneIdRange = $"{(package.Scenes.Count == 0 ? 0u : package.Scenes.Min(x => x.SceneId))} to {(package.Scenes.Count == 0 ? 0u : package.Scenes.Max(x => x.SceneId))}"
        };
    }

    /// <summary>
    /// SceneTargets.xml is looked for only in the directory of the given SceneData.xml path, and
    /// both files must exist before either one is parsed.
    /// </summary>
    private static ScenePackage LoadPackage(string sceneDataXmlPath)
    {
        if (!File.Exists(sceneDataXmlPath))
        {
            throw new FileNotFoundException("SceneData.xml not found.", sceneDataXmlPath);
        }

        var packageDir = Path.GetDirectoryName(sceneDataXmlPath)
            ?? throw new InvalidOperationException("Scene package path does not have a directory.");
        var sceneTargetsPath = Path.Combine(packageDir, "SceneTargets.xml");
        if (!File.Exists(sceneTargetsPath))
        {
            throw new FileNotFoundException("SceneTargets.xml not found.", sceneTargetsPath);
        }

        var scenes = LoadScenes(sceneDataXmlPath, out var actions);
        var targets = LoadTargets(sceneTargetsPath);
        // The emptiness checks run after both files have been parsed, so a format error in either
        // file is reported before an empty-table error.
        if (scenes.Count == 0)
        {
            throw new InvalidOperationException("SceneData.xml does not contain any <SceneData> rows.");
        }

        if (targets.Count == 0)
        {
            throw new InvalidOperationException("SceneTargets.xml does not contain any <SceneTarget> rows.");
        }

        return new ScenePackage(scenes, actions, targets);
    }

    /// <summary>
    /// Rows are read in document order with 1-based indexes that appear in error messages. Each
    /// scene's actions are added to the out list, tagged with its scene id, before the scene record
    /// itself is added.
    /// </summary>
    private static List<SceneRecord> LoadScenes(
        string sceneDataXmlPath,
        out List<SceneActionRecord> actions)
    {
        var doc = LoadRequiredRoot(sceneDataXmlPath, "SceneDataTable");
        var scenesParent = doc.Element("Scenes")
            ?? throw new InvalidOperationException("SceneData.xml is missing the <Scenes> node.");

        var result = new List<SceneRecord>();
        actions = [];

        var rowIndex = 0;
        foreach (var scene in scenesParent.Elements("SceneData"))
        {
            rowIndex++;
            var recordContext = $"SceneData row {rowIndex}";
            var sceneId = ReadRequiredUInt(scene, "s_dwSceneID", recordContext);
            var mapId = ReadRequiredInt(scene, "s_nMap", recordContext);
            // The value is read only so that the field must exist and hold an integer, and it is
            // then discarded.
            _ = ReadRequiredInt(scene, "s_nResion", recordContext);
            var isUsed = ReadRequiredBool(scene, "s_bUse", recordContext);
            var isSkippable = ReadRequiredBool(scene, "s_bSkip", recordContext);
            var title = ReadRequiredString(scene, "s_szTitle", recordContext);
            // The music field is likewise only required to be present; its text is not kept.
            _ = ReadRequiredString(scene, "s_szMusic", recordContext);

            // uint parsing accepts 0, so zero has to be rejected here.
            if (sceneId == 0)
            {
                throw new InvalidOperationException($"{recordContext} has invalid s_dwSceneID value: '0'.");
            }

            // Only the length is tested, so a title made only of whitespace passes.
            if (title.Length == 0)
            {
                throw new InvalidOperationException($"{recordContext} has empty required s_szTitle.");
            }

            var actionsParent = scene.Element("Actions")
                ?? throw new InvalidOperationException($"{recordContext} is missing the <Actions> node.");

            var actionIndex = 0;
            // An <Actions> node with no <Action> children is allowed, which gives a scene with no
            // actions.
            foreach (var action in actionsParent.Elements("Action"))
            {
                actionIndex++;
                var actionContext = $"{recordContext} Action row {actionIndex}";
                var mainTargetId = ReadRequiredUInt(action, "s_dwMainTarget", actionContext);
                var animationId = ReadRequiredUInt(action, "s_dwAni", actionContext);
                var talk = ReadRequiredString(action, "s_szTalk", actionContext);
                var effect = ReadRequiredString(action, "s_szEffect", actionContext);
                var sound = ReadRequiredString(action, "s_szSound", actionContext);

                var actionTargetsParent = action.Element("Targets")
                    ?? throw new InvalidOperationException($"{actionContext} is missing the <Targets> node.");

                var actionTargetRows = actionTargetsParent.Elements("Target").ToList();
                if (actionTargetRows.Count != ExpectedActionTargetCount)
                {
                    throw new InvalidOperationException(
                        $"{actionContext} must contain exactly {ExpectedActionTargetCount} <Target> rows, but contains {actionTargetRows.Count}.");
                }

                // Slots are filled by each row's Index attribute, not by the row's position, so
                // the order of <Target> rows in the XML does not matter.
                var targetIds = new uint[ExpectedActionTargetCount];
                foreach (var targetRow in actionTargetRows)
                {
                    var targetIndex = ReadRequiredIntAttribute(targetRow, "Index", actionContext);
                    if (targetIndex < 1 || targetIndex > ExpectedActionTargetCount)
                    {
                        throw new InvalidOperationException(
                            $"{actionContext} has out-of-range Target Index value: '{targetIndex}'.");
                    }

                    // The row's own text is the id. A row with Index="3" and text 42 stores 42 in
                    // targetIds[2].
                    targetIds[targetIndex - 1] = ParseUInt(targetRow.Value, $"{actionContext} Target {targetIndex}");
                }

                actions.Add(new SceneActionRecord(
                    sceneId,
                    mainTargetId,
                    targetIds,
                    animationId,
                    talk,
                    effect,
                    sound));
            }

            result.Add(new SceneRecord(sceneId, isUsed, isSkippable, mapId));
        }

        return result;
    }

    /// <summary>
    /// Zero uids are rejected, but repeated uids are kept and later counted by
    /// DuplicateSceneTargetUidCount. The other fields are parsed only to check their format.
    /// </summary>
    private static List<SceneTargetRecord> LoadTargets(string sceneTargetsXmlPath)
    {
        var doc = LoadRequiredRoot(sceneTargetsXmlPath, "SceneTargetTable");
        var targetsParent = doc.Element("Targets")
            ?? throw new InvalidOperationException("SceneTargets.xml is missing the <Targets> node.");

        var result = new List<SceneTargetRecord>();
        var rowIndex = 0;
        foreach (var record in targetsParent.Elements("SceneTarget"))
        {
            rowIndex++;
            var recordContext = $"SceneTarget row {rowIndex}";
            var uid = ReadRequiredUInt(record, "s_dwUID", recordContext);
            _ = ReadRequiredUInt(record, "s_dwModelID", recordContext);
            _ = ReadRequiredFloat(record, "s_fDist", recordContext);
            _ = ReadRequiredFloat(record, "s_fHeight", recordContext);
            _ = ReadRequiredString(record, "s_szName", recordContext);

            if (uid == 0)
            {
                throw new InvalidOperationException($"{recordContext} has invalid s_dwUID value: '0'.");
            }

            result.Add(new SceneTargetRecord(uid));
        }

        return result;
    }

    /// <summary>
    /// XDocument.Load throws on malformed XML. Only the root's local name is compared, so an XML
    /// namespace on the root does not cause a mismatch.
    /// </summary>
    private static XElement LoadRequiredRoot(string xmlPath, string expectedRootName)
    {
        var doc = XDocument.Load(xmlPath);
        var root = doc.Root
            ?? throw new InvalidOperationException(Path.GetFileName(xmlPath) + " is missing a root node.");

        if (root.Name.LocalName != expectedRootName)
        {
            throw new InvalidOperationException(Path.GetFileName(xmlPath) + " root node must be <" + expectedRootName + ">.");
        }

        return root;
    }

    /// <summary>
    /// Element returns the first child with that name, and parsing uses the invariant culture, so
    /// the result does not depend on the machine's locale settings.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException(
                $"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Negative numbers and values above uint.MaxValue fail ParseUInt and raise an error naming
    /// both the row and the field.
    /// </summary>
    private static uint ReadRequiredUInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        return ParseUInt(element.Value, $"{recordContext} {elementName}");
    }

    /// <summary>
    /// NumberStyles.Float with the invariant culture accepts a dot as the decimal separator and
    /// exponent notation such as 1.5e2.
    /// </summary>
    private static float ReadRequiredFloat(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");

        if (!float.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException(
                $"{recordContext} has invalid float value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Only the integers 0 and 1 are accepted; text such as "true" already fails in
    /// ReadRequiredInt.
    /// </summary>
    private static bool ReadRequiredBool(XElement parent, string elementName, string recordContext)
    {
        var value = ReadRequiredInt(parent, elementName, recordContext);
        if (value is not 0 and not 1)
        {
            throw new InvalidOperationException(
                $"{recordContext} has invalid bool value in '{elementName}': '{value}'.");
        }

        return value == 1;
    }

    /// <summary>
    /// Element.Value joins all descendant text, and an empty element yields an empty string rather
    /// than an error.
    /// </summary>
    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        return element.Value;
    }

    /// <summary>
    /// The error wording names a Target because this reader is used only for the Index attribute of
    /// &lt;Target&gt; rows.
    /// </summary>
    private static int ReadRequiredIntAttribute(XElement element, string attributeName, string recordContext)
    {
        var attribute = element.Attribute(attributeName)
            ?? throw new InvalidOperationException($"{recordContext} is missing required Target '{attributeName}' attribute.");

        if (!int.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            throw new InvalidOperationException(
                $"{recordContext} has invalid Target '{attributeName}' attribute value: '{attribute.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// NumberStyles.Integer allows leading and trailing whitespace, so " 12 " parses as 12.
    /// </summary>
    private static uint ParseUInt(string value, string recordContext)
    {
        if (!uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
        {
            throw new InvalidOperationException($"{recordContext} has invalid unsigned integer value: '{value}'.");
        }

        return parsed;
    }

    /// <summary>
    /// Only the first column of each result row is read, and repeated values collapse in the set.
    /// </summary>
    private static HashSet<int> ReadIntSet(SqlConnection connection, string sql)
    {
        using var command = new SqlCommand(sql, connection);
        using var reader = command.ExecuteReader();

        var values = new HashSet<int>();
        while (reader.Read())
        {
            values.Add(Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture));
        }

        return values;
    }

    /// <summary>
    /// Counts extra occurrences, not distinct repeated values. For example, 5, 5, 5, 8 groups 5
    /// three times, which adds 2, and 8 adds nothing, for a total of 2.
    /// </summary>
    private static int CountDuplicates<T>(IEnumerable<T> values)
    {
        return values
            .GroupBy(x => x)
            .Where(x => x.Count() > 1)
            .Sum(x => x.Count() - 1);
    }

    private sealed record ScenePackage(
        List<SceneRecord> Scenes,
        List<SceneActionRecord> Actions,
        List<SceneTargetRecord> Targets);

    private sealed record SceneRecord(
        uint SceneId,
        bool IsUsed,
        bool IsSkippable,
        int MapId);

    /// <summary>
    /// LoadScenes always builds TargetIds with ExpectedActionTargetCount entries, where 0 marks an
    /// empty slot.
    /// </summary>
    private sealed record SceneActionRecord(
        uint SceneId,
        uint MainTargetId,
        uint[] TargetIds,
        uint AnimationId,
        string Talk,
        string Effect,
        string Sound);

    private sealed record SceneTargetRecord(uint Uid);
}
