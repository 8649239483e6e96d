/*
 * Carries three counts: records read, rows deleted and rows inserted.
 */
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public sealed class MonthlyEventImportSummary
{
    public int RecordCount { get; init; }
    public int DeletedCount { get; init; }
    public int InsertedCount { get; init; }
}
