/*
 * Holds the counts for an item list asset import: six parsed counts, six counts of deleted rows,
 * and Inserted* properties that are computed rather than stored.
 */
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public sealed class ItemListAssetImportSummary
{
    public int ItemInfoCount { get; init; }
    public int ItemCraftCount { get; init; }
    public int ItemCraftMaterialCount { get; init; }
    public int AccessoryRollCount { get; init; }
    public int AccessoryRollStatusCount { get; init; }
    public int XaiCount { get; init; }

    public int DeletedItemInfoCount { get; init; }
    public int DeletedItemCraftCount { get; init; }
    public int DeletedItemCraftMaterialCount { get; init; }
    public int DeletedAccessoryRollCount { get; init; }
    public int DeletedAccessoryRollStatusCount { get; init; }
    public int DeletedXaiCount { get; init; }
    /// <summary>
    /// Inserted counts are not set separately. Each one returns the matching parsed count, so it
    /// always equals what was parsed.
    /// </summary>
    public int InsertedItemInfoCount => ItemInfoCount;
    public int InsertedItemCraftCount => ItemCraftCount;
    public int InsertedItemCraftMaterialCount => ItemCraftMaterialCount;
    public int InsertedAccessoryRollCount => AccessoryRollCount;
    public int InsertedAccessoryRollStatusCount => AccessoryRollStatusCount;
    public int InsertedXaiCount => XaiCount;
}
