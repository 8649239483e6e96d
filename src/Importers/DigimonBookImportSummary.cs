/*
 * Holds integer counts named for XML records read and for deck rows deleted and inserted. Each
 * count can be set only during object initialization, through init accessors. The class is sealed
 * and has no behavior of its own.
 */
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public sealed class DigimonBookImportSummary
{
    public int BookInfoXmlRecordCount { get; init; }
    public int SyntheticBookInfoCount { get; init; }
    public int DeckBuffRecordCount { get; init; }
    public int DeckBuffOptionRecordCount { get; init; }
    public int EncyclopediaExceptionRecordCount { get; init; }
    public int DeckCompositionRecordCount { get; init; }
    public int DeletedDeckBookInfoCount { get; init; }
    public int DeletedDeckBuffCount { get; init; }
    public int DeletedDeckBuffOptionCount { get; init; }
    public int InsertedDeckBookInfoCount { get; init; }
    public int InsertedDeckBuffCount { get; init; }
    public int InsertedDeckBuffOptionCount { get; init; }
}
