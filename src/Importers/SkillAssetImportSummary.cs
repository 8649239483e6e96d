/*
 * Carries the counts from a skill asset import: rows read per table, rows skipped as invalid or
 * ignored, and rows deleted beforehand.
 */
using Microsoft.Data.SqlClient;




namespace XmlTool.Importers;



public sealed class SkillAssetImportSummary

{

    public int SkillInfoCount { get; init; }

    public int SkillCodeCount { get; init; }

    public int SkillCodeApplyCount { get; init; }

    public int TamerSkillCount { get; init; }

    public int AreaCheckCount { get; init; }

    public int InvalidInvokeRateCount { get; init; }

    public int IgnoredMemorySkillCount { get; init; }

    public int DeletedSkillInfoCount { get; init; }

    public int DeletedSkillCodeCount { get; init; }

    public int DeletedSkillCodeApplyCount { get; init; }

    public int DeletedTamerSkillCount { get; init; }

    /// <summary>
    /// The Inserted properties hold no values of their own and always equal the matching source
    /// counts.
    /// </summary>
    public int InsertedSkillInfoCount => SkillInfoCount;

    public int InsertedSkillCodeCount => SkillCodeCount;

    public int InsertedSkillCodeApplyCount => SkillCodeApplyCount;

    public int InsertedTamerSkillCount => TamerSkillCount;

}
