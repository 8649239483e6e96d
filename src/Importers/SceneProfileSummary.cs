/*
 * Holds the counts and formatted id range that summarize a scene data set, each value set once
 * through an object initializer.
 */
namespace XmlTool.Importers;

public sealed class SceneProfileSummary
{
    public int SceneCount { get; init; }
    public int UsedSceneCount { get; init; }
    public int SkippableSceneCount { get; init; }
    public int ActionCount { get; init; }
    public int SceneTargetCount { get; init; }
    public int DistinctMapCount { get; init; }
    public int DistinctReferencedTargetCount { get; init; }
    public int MissingSceneTargetReferenceCount { get; init; }
    public int MissingAssetMapCount { get; init; }
    public int ActionWithEffectCount { get; init; }
    public int ActionWithSoundCount { get; init; }
    public int DuplicateSceneIdCount { get; init; }
    public int DuplicateSceneTargetUidCount { get; init; }
    /// <summary>
    /// Defaults to an empty string, so an unassigned range is never null.
    /// </summary>
    public string SceneIdRange { get; init; } = string.Empty;
}
