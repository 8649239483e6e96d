/*
 * Holds the counts of a Digimon base info import: records read, rows deleted and inserted, and
 * three separate counts of deleted invalid rows.
 */
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers
{
    public sealed class DigimonBaseInfoImportSummary
    {
        public int RecordCount { get; init; }
        public int DeletedCount { get; init; }
        public int InsertedCount { get; init; }
        public int DeletedInvalidDigimonCount { get; init; }
        public int DeletedInvalidEvolutionCount { get; init; }
        public int DeletedInvalidEncyclopediaEvolutionCount { get; init; }
    }
}
