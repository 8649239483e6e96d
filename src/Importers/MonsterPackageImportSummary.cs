/*
 * Holds the counts from one monster package import: the monster and skill records read, and the
 * rows deleted and inserted per table, all set once at construction.
 */
namespace XmlTool.Importers;

public sealed class MonsterPackageImportSummary
{
    public int MonsterRecordCount { get; init; }

    public int MonsterSkillRecordCount { get; init; }

    public int DeletedMonsterBaseInfoCount { get; init; }

    public int DeletedMonsterSkillCount { get; init; }

    public int DeletedMonsterSkillInfoCount { get; init; }

    public int InsertedMonsterBaseInfoCount { get; init; }

    public int InsertedMonsterSkillCount { get; init; }

    public int InsertedMonsterSkillInfoCount { get; init; }
}
