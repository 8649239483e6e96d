/*
 * Reads four XML asset files into in-memory row lists, then either only validates them or replaces
 * six [Asset] SQL Server tables with them. LoadPackage drives the parsing. Each Load* method walks
 * its document, checks required fields and numeric ranges through the ReadRequired* and Validate*
 * helpers, and gives every row a 1-based Id; child rows carry the Id of the parent row they were
 * read under. ImportReplace then works inside one transaction: it counts and deletes the existing
 * rows, inserts the new ones with their explicit Ids, reseeds each identity to its row count and
 * commits. Any exception during the database work switches identity insert off where possible,
 * rolls the transaction back and rethrows, so none of the deletes or inserts are committed.
 */
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public static class ItemListAssetImporter
{
    /// <summary>
    /// Parses and checks all four files exactly as an import would, but never opens a database
    /// connection, and reports how many rows of each kind were produced. The Deleted*Count values
    /// of the summary are not assigned here. A missing file, wrong root, missing field, bad number
    /// or duplicate id surfaces as the same exception LoadPackage throws.
    /// </summary>
    public static ItemListAssetImportSummary ValidateXml(
        string itemListXmlPath,
        string itemMakingXmlPath,
        string itemAccessoryXmlPath,
        string itemXaiXmlPath)
    {
        // LoadPackage throws on the first problem it finds, so reaching the summary means all four
        // files passed every check.
        var package = LoadPackage(itemListXmlPath, itemMakingXmlPath, itemAccessoryXmlPath, itemXaiXmlPath);
        return new ItemListAssetImportSummary
        {
            ItemInfoCount = package.ItemInfo.Count,
            ItemCraftCount = package.ItemCraft.Count,
            ItemCraftMaterialCount = package.ItemCraftMaterials.Count,
            AccessoryRollCount = package.AccessoryRoll.Count,
            AccessoryRollStatusCount = package.AccessoryRollStatus.Count,
            XaiCount = package.Xai.Count
        };
    }

    /// <summary>
    /// Replaces the contents of all six [Asset] tables with the rows parsed from the files. Parsing
    /// finishes completely before the connection is opened, so a bad file fails without touching
    /// the database. Returns the new row counts together with how many rows each table held before
    /// the delete.
    /// </summary>
    public static ItemListAssetImportSummary ImportReplace(
        string connectionString,
        string itemListXmlPath,
        string itemMakingXmlPath,
        string itemAccessoryXmlPath,
        string itemXaiXmlPath)
    {
        var package = LoadPackage(itemListXmlPath, itemMakingXmlPath, itemAccessoryXmlPath, itemXaiXmlPath);
        // Guards against wiping the tables with an empty import. An ItemList with no sINFO rows
        // stops here, while the other five lists may be empty.
        if (package.ItemInfo.Count == 0)
        {
            throw new InvalidOperationException("ItemList.xml does not contain any item rows.");
        }

        // The connection is opened only after parsing succeeds. The using declarations dispose the
        // transaction and then the connection when the method exits, on success or failure.
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        // All counts, deletes, inserts and reseeds below run on this one transaction. Every
        // command created in the helpers is given it, since a command on a connection with a
        // pending local transaction must be enlisted in it.
        using var transaction = connection.BeginTransaction();

        try
        {
            // Row counts are read before the deletes so the summary can report how many rows each
            // table held; they run in the same transaction as the deletes that follow.
            int deletedAccessoryStatus = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[AccessoryRollStatus];");
            int deletedAccessory = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[AccessoryRoll];");
            int deletedCraftMaterials = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[ItemCraftMaterial];");
            int deletedCraft = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[ItemCraft];");
            int deletedXai = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[Xai];");
            int deletedItemInfo = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[ItemInfo];");

            // Rows that store another table's Id (AccessoryRollStatus points at AccessoryRoll,
            // ItemCraftMaterial at ItemCraft) are deleted before the rows they point at. The
            // inserts below go parent first, so at no step does a remaining row refer to an Id
            // that is absent.
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[AccessoryRollStatus];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[AccessoryRoll];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[ItemCraftMaterial];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[ItemCraft];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[Xai];");
            ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[ItemInfo];");

            // Each insert turns IDENTITY_INSERT on for its own table and off again before
            // returning. SQL Server allows it on for only one table per session at a time, so this
            // sequence depends on every method switching it back off.
            InsertItemInfo(connection, transaction, package.ItemInfo);
            InsertItemCraft(connection, transaction, package.ItemCraft);
            InsertItemCraftMaterial(connection, transaction, package.ItemCraftMaterials);
            InsertAccessoryRoll(connection, transaction, package.AccessoryRoll);
            InsertAccessoryRollStatus(connection, transaction, package.AccessoryRollStatus);
            InsertXai(connection, transaction, package.Xai);

            // The loaders number each list 1..N with no gaps, so the row count equals the largest
            // Id written. Reseeding to that count makes the next identity value the server
            // generates follow it; for example, 1200 item rows leave the next generated ItemInfo
            // Id at 1201.
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[ItemInfo]', RESEED, {package.ItemInfo.Count});");
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[ItemCraft]', RESEED, {package.ItemCraft.Count});");
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[ItemCraftMaterial]', RESEED, {package.ItemCraftMaterials.Count});");
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[AccessoryRoll]', RESEED, {package.AccessoryRoll.Count});");
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[AccessoryRollStatus]', RESEED, {package.AccessoryRollStatus.Count});");
            ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[Xai]', RESEED, {package.Xai.Count});");

            // Commit happens only after every reseed succeeds. The summary is built from the
            // parsed lists and from the counts taken before deletion.
            transaction.Commit();
            return new ItemListAssetImportSummary
            {
                ItemInfoCount = package.ItemInfo.Count,
                ItemCraftCount = package.ItemCraft.Count,
                ItemCraftMaterialCount = package.ItemCraftMaterials.Count,
                AccessoryRollCount = package.AccessoryRoll.Count,
                AccessoryRollStatusCount = package.AccessoryRollStatus.Count,
                XaiCount = package.Xai.Count,
                DeletedItemInfoCount = deletedItemInfo,
                DeletedItemCraftCount = deletedCraft,
                DeletedItemCraftMaterialCount = deletedCraftMaterials,
                DeletedAccessoryRollCount = deletedAccessory,
                DeletedAccessoryRollStatusCount = deletedAccessoryStatus,
                DeletedXaiCount = deletedXai
            };
        }
        catch
        {
            // A failure may leave one table with IDENTITY_INSERT still on, for example when an
            // insert throws between its ON and OFF, so each table is switched off here.
            // TryDisableIdentityInsert swallows its own errors so that the rollback and rethrow
            // are still reached.
            TryDisableIdentityInsert(connection, transaction, "[Asset].[ItemInfo]");
            TryDisableIdentityInsert(connection, transaction, "[Asset].[ItemCraft]");
            TryDisableIdentityInsert(connection, transaction, "[Asset].[ItemCraftMaterial]");
            TryDisableIdentityInsert(connection, transaction, "[Asset].[AccessoryRoll]");
            TryDisableIdentityInsert(connection, transaction, "[Asset].[AccessoryRollStatus]");
            TryDisableIdentityInsert(connection, transaction, "[Asset].[Xai]");
            // Undoes every delete and insert made so far, then rethrows the original exception to
            // the caller.
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Loads the four files in a fixed order, then checks id uniqueness. The first failure stops
    /// the whole load, so a partially built package is never returned.
    /// </summary>
    private static ItemListPackage LoadPackage(
        string itemListXmlPath,
        string itemMakingXmlPath,
        string itemAccessoryXmlPath,
        string itemXaiXmlPath)
    {
        var itemInfo = LoadItemInfo(itemListXmlPath);
        var itemCraft = new List<ItemCraftRecord>();
        var itemCraftMaterials = new List<ItemCraftMaterialRecord>();
        // Craft and material lists are filled together in one pass because each material needs the
        // Id of the craft row it is read under.
        LoadItemCraft(itemMakingXmlPath, itemCraft, itemCraftMaterials);

        var accessoryRoll = new List<AccessoryRollRecord>();
        var accessoryRollStatus = new List<AccessoryRollStatusRecord>();
        // Roll and status lists are filled together for the same reason: each status row records
        // the Id of the roll row it belongs to.
        LoadAccessoryRoll(itemAccessoryXmlPath, accessoryRoll, accessoryRollStatus);

        var xai = LoadXai(itemXaiXmlPath);

        // Only these three ItemId sets are checked. Craft and material rows are not checked and
        // may repeat ItemId values. For accessories the ItemId comes from AccessoryIndex, which is
        // why the message names that field.
        EnsureUnique(itemInfo.Select(x => x.ItemId), "ItemList.xml contains duplicate ItemId values.");
        EnsureUnique(accessoryRoll.Select(x => x.ItemId), "ItemAcessorys.xml contains duplicate AccessoryIndex values.");
        EnsureUnique(xai.Select(x => x.ItemId), "ItemXai.xml contains duplicate ItemID values.");

        return new ItemListPackage(itemInfo, itemCraft, itemCraftMaterials, accessoryRoll, accessoryRollStatus, xai);
    }

    /// <summary>
    /// Builds one ItemInfoRecord per sINFO child of ITEM/index, numbering Ids from 1. Every listed
    /// field is required: an absent element or a value that does not parse throws with the row
    /// number. Child elements not named here are ignored.
    /// </summary>
    private static List<ItemInfoRecord> LoadItemInfo(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("ItemList.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        // The root is matched by its local name only.
        if (root == null || root.Name.LocalName != "ITEM")
        {
            throw new InvalidOperationException("ItemList.xml root node must be <ITEM>.");
        }

        var indexElement = root.Element("index");
        if (indexElement == null)
        {
            throw new InvalidOperationException("ItemList.xml is missing the <index> node.");
        }

        var records = new List<ItemInfoRecord>();
        // identityIndex becomes the table Id and rowNumber is used only in messages. Both start
        // counting at the first row and stay equal because no row is skipped.
        int identityIndex = 1;
        int rowNumber = 0;

        // Only direct sINFO children of index are read, in document order, and that order fixes
        // their Ids.
        foreach (var infoElement in indexElement.Elements("sINFO"))
        {
            rowNumber++;
            string context = $"ItemList row {rowNumber}";
            string name = ReadRequiredString(infoElement, "s_szName", context);
            // Checked after trimming, so surrounding whitespace does not count toward the
            // 100-character limit.
            if (name.Length > 100)
            {
                throw new InvalidOperationException($"{context} has Name length {name.Length}, which exceeds Asset.ItemInfo.Name max length 100.");
            }

            // These fields are read into locals first because they are range-checked before the
            // record is built; the rest are read inline in the initializer.
            int tamerMinLevel = ReadRequiredInt(infoElement, "s_nTamerReqMinLevel", context);
            int tamerMaxLevel = ReadRequiredInt(infoElement, "s_nTamerReqMaxLevel", context);
            int digimonMinLevel = ReadRequiredInt(infoElement, "s_nDigimonReqMinLevel", context);
            int digimonMaxLevel = ReadRequiredInt(infoElement, "s_nDigimonReqMaxLevel", context);
            int boundType = ReadRequiredInt(infoElement, "s_nBelonging", context);
            int target = ReadRequiredInt(infoElement, "s_nUseCharacter", context);
            int applyValueMin = ReadRequiredInt(infoElement, "s_btApplyRateMin", context);
            int applyValueMax = ReadRequiredInt(infoElement, "s_btApplyRateMax", context);
            int applyElement = ReadRequiredInt(infoElement, "s_btApplyElement", context);
            int overlap = ReadRequiredInt(infoElement, "s_nOverlap", context);

            // The range checks make the narrowing casts in the initializer lossless. A value such
            // as 300 in s_nTamerReqMinLevel throws here instead of being cast to byte 44.
            ValidateByteRange(tamerMinLevel, "s_nTamerReqMinLevel", context);
            ValidateByteRange(tamerMaxLevel, "s_nTamerReqMaxLevel", context);
            ValidateByteRange(digimonMinLevel, "s_nDigimonReqMinLevel", context);
            ValidateByteRange(digimonMaxLevel, "s_nDigimonReqMaxLevel", context);
            ValidateShortRange(applyValueMin, "s_btApplyRateMin", context);
            ValidateShortRange(applyValueMax, "s_btApplyRateMax", context);
            ValidateShortRange(applyElement, "s_btApplyElement", context);
            ValidateShortRange(overlap, "s_nOverlap", context);

            // Target must be 0 through 3; any other s_nUseCharacter value rejects the row.
            if (target is < 0 or > 3)
            {
                throw new InvalidOperationException($"{context} has unsupported ItemConsumeTarget value '{target}' in 's_nUseCharacter'.");
            }

            // Id is read before the increment, so the first row gets 1 and the next row 2.
            // SkillCode and SellPrice go through ReadRequiredLong and so accept values beyond the
            // int range.
            records.Add(new ItemInfoRecord
            {
                Id = identityIndex++,
                ItemId = ReadRequiredInt(infoElement, "s_dwItemID", context),
                Name = name,
                Class = ReadRequiredInt(infoElement, "s_nClass", context),
                Type = ReadRequiredInt(infoElement, "s_nType_L", context),
                TypeN = ReadRequiredInt(infoElement, "s_nTypeValue", context),
                ApplyValueMin = (short)applyValueMin,
                ApplyValueMax = (short)applyValueMax,
                ApplyElement = (short)applyElement,
                Section = ReadRequiredInt(infoElement, "s_nSection", context),
                SellType = ReadRequiredInt(infoElement, "s_nSellType", context),
                BoundType = boundType,
                UseTimeType = ReadRequiredInt(infoElement, "s_btUseTimeType", context),
                SkillCode = ReadRequiredLong(infoElement, "s_dwSkill", context),
                TamerMinLevel = (byte)tamerMinLevel,
                TamerMaxLevel = (byte)tamerMaxLevel,
                DigimonMinLevel = (byte)digimonMinLevel,
                DigimonMaxLevel = (byte)digimonMaxLevel,
                SellPrice = ReadRequiredLong(infoElement, "s_dwSale", context),
                ScanPrice = ReadRequiredInt(infoElement, "s_dwScanPrice", context),
                DigicorePrice = ReadRequiredInt(infoElement, "s_dwDigiCorePrice", context),
                EventPriceId = ReadRequiredInt(infoElement, "s_nEventItemType", context),
                EventPriceAmount = ReadRequiredInt(infoElement, "s_dwEventItemPrice", context),
                UsageTimeMinutes = ReadRequiredInt(infoElement, "s_nUseTime_Min", context),
                Overlap = (short)overlap,
                Target = target
            });
        }

        return records;
    }

    /// <summary>
    /// Flattens the Npc, MainCategories, MainCategory, SubCategories, SubCategory, Productions,
    /// Production tree into craft rows, and each Production's Materials/Material children into
    /// material rows. A missing container element at any level is skipped quietly rather than
    /// treated as an error. Every Production and Material found must still have all its required
    /// fields.
    /// </summary>
    private static void LoadItemCraft(string xmlPath, List<ItemCraftRecord> itemCraft, List<ItemCraftMaterialRecord> itemCraftMaterials)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("ItemMaking.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root == null || root.Name.LocalName != "ItemMaking")
        {
            throw new InvalidOperationException("ItemMaking.xml root node must be <ItemMaking>.");
        }

        var npcsElement = root.Element("Npcs");
        if (npcsElement == null)
        {
            throw new InvalidOperationException("ItemMaking.xml is missing the <Npcs> node.");
        }

        // Both counters run across the whole file, not per NPC, so craft and material Ids are
        // unique and gap-free over all NPCs.
        int craftIdentity = 1;
        int materialIdentity = 1;
        int npcRow = 0;

        foreach (var npcElement in npcsElement.Elements("Npc"))
        {
            npcRow++;
            // NpcId is required on every Npc, even one without MainCategories that produces no
            // rows.
            int npcId = ReadRequiredInt(npcElement, "NpcId", $"ItemMaking NPC row {npcRow}");
            var mainCategoriesElement = npcElement.Element("MainCategories");
            if (mainCategoriesElement == null)
            {
                continue;
            }

            foreach (var mainCategoryElement in mainCategoriesElement.Elements("MainCategory"))
            {
                var subCategoriesElement = mainCategoryElement.Element("SubCategories");
                if (subCategoriesElement == null)
                {
                    continue;
                }

                foreach (var subCategoryElement in subCategoriesElement.Elements("SubCategory"))
                {
                    var productionsElement = subCategoryElement.Element("Productions");
                    if (productionsElement == null)
                    {
                        continue;
                    }

                    foreach (var productionElement in productionsElement.Elements("Production"))
                    {
                        // craftIdentity has not been incremented yet, so the context names this
                        // production's own future Id. The same context is reused for its
                        // materials.
                        string context = $"ItemMaking NPC {npcId} production {craftIdentity}";
                        int successPercentage = ReadRequiredInt(productionElement, "SuccessPercentage", context);
                        // SuccessPercentage is scaled by 100 in the file, and only exact multiples
                        // are accepted: 7500 becomes 75, while 7550 throws. A negative multiple
                        // such as -100 passes this check but is rejected by the byte range check
                        // below, as is any multiple above 25500.
                        if (successPercentage % 100 != 0)
                        {
                            throw new InvalidOperationException($"{context} has SuccessPercentage '{successPercentage}' which cannot be normalized cleanly to the server's 0..100 byte rate.");
                        }

                        int successRate = successPercentage / 100;
                        ValidateByteRange(successRate, "SuccessPercentage/100", context);

                        // The Id is captured before the materials loop so every material read
                        // below records this craft row as its parent.
                        int itemCraftId = craftIdentity++;
                        itemCraft.Add(new ItemCraftRecord
                        {
                            Id = itemCraftId,
                            SequencialId = ReadRequiredInt(productionElement, "UniqueId", context),
                            ItemId = ReadRequiredInt(productionElement, "ItemId", context),
                            NpcId = npcId,
                            SuccessRate = (byte)successRate,
                            Price = ReadRequiredLong(productionElement, "ItemCost", context),
                            Amount = ReadRequiredInt(productionElement, "ItemCount", context)
                        });

                        // The craft row is already added, so a production without Materials still
                        // yields one craft row and no material rows.
                        var materialsElement = productionElement.Element("Materials");
                        if (materialsElement == null)
                        {
                            continue;
                        }

                        foreach (var materialElement in materialsElement.Elements("Material"))
                        {
                            itemCraftMaterials.Add(new ItemCraftMaterialRecord
                            {
                                Id = materialIdentity++,
                                ItemId = ReadRequiredInt(materialElement, "ItemId", context),
                                Amount = ReadRequiredInt(materialElement, "ItemCount", context),
                                ItemCraftId = itemCraftId
                            });
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Produces one roll row per Item under the root and one status row per non-zero Option in its
    /// Options element. Roll Ids follow the Item order from 1. Status Ids count only kept options,
    /// so skipped options leave no gaps.
    /// </summary>
    private static void LoadAccessoryRoll(string xmlPath, List<AccessoryRollRecord> accessoryRoll, List<AccessoryRollStatusRecord> accessoryRollStatus)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("ItemAcessorys.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root == null || root.Name.LocalName != "ItemAcessory")
        {
            throw new InvalidOperationException("ItemAcessorys.xml root node must be <ItemAcessory>.");
        }

        int rowNumber = 1;
        int statusIdentity = 1;

        foreach (var itemElement in root.Elements("Item"))
        {
            string context = $"ItemAcessorys row {rowNumber}";
            // rowNumber serves as both the message row number and the roll Id. It is
            // post-incremented, so the first Item gets Id 1.
            int accessoryRollId = rowNumber++;
            accessoryRoll.Add(new AccessoryRollRecord
            {
                Id = accessoryRollId,
                ItemId = ReadRequiredInt(itemElement, "AccessoryIndex", context),
                StatusAmount = ReadRequiredInt(itemElement, "GainOption", context),
                RerollAmount = ReadRequiredInt(itemElement, "ChangeableOptionNumber", context)
            });

            var optionsElement = itemElement.Element("Options");
            if (optionsElement == null)
            {
                continue;
            }

            foreach (var optionElement in optionsElement.Elements("Option"))
            {
                // s_nOptIdx must still be present and numeric even on options that are then
                // skipped.
                int optionType = ReadRequiredInt(optionElement, "s_nOptIdx", context);
                // An option type of 0 produces no status row and consumes no status Id; s_nMin and
                // s_nMax are not read for it.
                if (optionType == 0)
                {
                    continue;
                }

                accessoryRollStatus.Add(new AccessoryRollStatusRecord
                {
                    Id = statusIdentity++,
                    Type = optionType,
                    MinValue = ReadRequiredInt(optionElement, "s_nMin", context),
                    MaxValue = ReadRequiredInt(optionElement, "s_nMax", context),
                    AccessoryRollAssetId = accessoryRollId
                });
            }
        }
    }

    /// <summary>
    /// Builds one record per Item under ItemXai, numbered from 1. MaxCrystal is range-checked as a
    /// short before being narrowed into XCrystals.
    /// </summary>
    private static List<XaiRecord> LoadXai(string xmlPath)
    {
        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException("ItemXai.xml not found.", xmlPath);
        }

        var document = XDocument.Load(xmlPath);
        var root = document.Root;
        if (root == null || root.Name.LocalName != "ItemXai")
        {
            throw new InvalidOperationException("ItemXai.xml root node must be <ItemXai>.");
        }

        var records = new List<XaiRecord>();
        int identity = 1;

        foreach (var itemElement in root.Elements("Item"))
        {
            // identity is incremented only in the initializer below, so the context shows the
            // row's 1-based position, which is also its future Id.
            string context = $"ItemXai row {identity}";
            int maxCrystal = ReadRequiredInt(itemElement, "MaxCrystal", context);
            ValidateShortRange(maxCrystal, "MaxCrystal", context);

            records.Add(new XaiRecord
            {
                Id = identity++,
                ItemId = ReadRequiredInt(itemElement, "ItemID", context),
                XGauge = ReadRequiredInt(itemElement, "XGauge", context),
                XCrystals = (short)maxCrystal
            });
        }

        return records;
    }

    /// <summary>
    /// Writes every ItemInfo row with its own Id through one parameterised command reused for each
    /// row. IDENTITY_INSERT is switched on first and off only after the loop, so an exception from
    /// any row leaves it on; the catch block in ImportReplace handles that.
    /// </summary>
    private static void InsertItemInfo(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<ItemInfoRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ItemInfo] ON;");
        const string sql = @"
INSERT INTO [Asset].[ItemInfo]
([Id], [ItemId], [Name], [Class], [Type], [TypeN], [ApplyValueMin], [ApplyValueMax], [ApplyElement], [Section], [SellType], [BoundType], [UseTimeType], [SkillCode], [TamerMinLevel], [TamerMaxLevel], [DigimonMinLevel], [DigimonMaxLevel], [SellPrice], [ScanPrice], [DigicorePrice], [EventPriceId], [EventPriceAmount], [UsageTimeMinutes], [Overlap], [Target])
VALUES
(@Id, @ItemId, @Name, @Class, @Type, @TypeN, @ApplyValueMin, @ApplyValueMax, @ApplyElement, @Section, @SellType, @BoundType, @UseTimeType, @SkillCode, @TamerMinLevel, @TamerMaxLevel, @DigimonMinLevel, @DigimonMaxLevel, @SellPrice, @ScanPrice, @DigicorePrice, @EventPriceId, @EventPriceAmount, @UsageTimeMinutes, @Overlap, @Target);";

        // Parameter names must match the @ placeholders in the SQL text exactly, because the
        // per-row assignments look them up by name and an unknown name throws.
        using var command = new SqlCommand(sql, connection, transaction);
        AddParameter(command, "@Id");
        AddParameter(command, "@ItemId");
        AddParameter(command, "@Name");
        AddParameter(command, "@Class");
        AddParameter(command, "@Type");
        AddParameter(command, "@TypeN");
        AddParameter(command, "@ApplyValueMin");
        AddParameter(command, "@ApplyValueMax");
        AddParameter(command, "@ApplyElement");
        AddParameter(command, "@Section");
        AddParameter(command, "@SellType");
        AddParameter(command, "@BoundType");
        AddParameter(command, "@UseTimeType");
        AddParameter(command, "@SkillCode");
        AddParameter(command, "@TamerMinLevel");
        AddParameter(command, "@TamerMaxLevel");
        AddParameter(command, "@DigimonMinLevel");
        AddParameter(command, "@DigimonMaxLevel");
        AddParameter(command, "@SellPrice");
        AddParameter(command, "@ScanPrice");
        AddParameter(command, "@DigicorePrice");
        AddParameter(command, "@EventPriceId");
        AddParameter(command, "@EventPriceAmount");
        AddParameter(command, "@UsageTimeMinutes");
        AddParameter(command, "@Overlap");
        AddParameter(command, "@Target");

        // Rows are sent one statement at a time in list order, so Ids reach the table in ascending
        // order.
        foreach (var record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@ItemId"].Value = record.ItemId;
            command.Parameters["@Name"].Value = record.Name;
            command.Parameters["@Class"].Value = record.Class;
            command.Parameters["@Type"].Value = record.Type;
            command.Parameters["@TypeN"].Value = record.TypeN;
            command.Parameters["@ApplyValueMin"].Value = record.ApplyValueMin;
            command.Parameters["@ApplyValueMax"].Value = record.ApplyValueMax;
            command.Parameters["@ApplyElement"].Value = record.ApplyElement;
            command.Parameters["@Section"].Value = record.Section;
            command.Parameters["@SellType"].Value = record.SellType;
            command.Parameters["@BoundType"].Value = record.BoundType;
            command.Parameters["@UseTimeType"].Value = record.UseTimeType;
            command.Parameters["@SkillCode"].Value = record.SkillCode;
            command.Parameters["@TamerMinLevel"].Value = record.TamerMinLevel;
            command.Parameters["@TamerMaxLevel"].Value = record.TamerMaxLevel;
            command.Parameters["@DigimonMinLevel"].Value = record.DigimonMinLevel;
            command.Parameters["@DigimonMaxLevel"].Value = record.DigimonMaxLevel;
            command.Parameters["@SellPrice"].Value = record.SellPrice;
            command.Parameters["@ScanPrice"].Value = record.ScanPrice;
            command.Parameters["@DigicorePrice"].Value = record.DigicorePrice;
            command.Parameters["@EventPriceId"].Value = record.EventPriceId;
            command.Parameters["@EventPriceAmount"].Value = record.EventPriceAmount;
            command.Parameters["@UsageTimeMinutes"].Value = record.UsageTimeMinutes;
            command.Parameters["@Overlap"].Value = record.Overlap;
            command.Parameters["@Target"].Value = record.Target;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ItemInfo] OFF;");
    }

    /// <summary>
    /// Follows the same pattern as InsertItemInfo for the craft table. These rows are written
    /// before InsertItemCraftMaterial writes rows that store their Id.
    /// </summary>
    private static void InsertItemCraft(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<ItemCraftRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ItemCraft] ON;");
        const string sql = @"
INSERT INTO [Asset].[ItemCraft]
([Id], [SequencialId], [ItemId], [NpcId], [SuccessRate], [Price], [Amount])
VALUES
(@Id, @SequencialId, @ItemId, @NpcId, @SuccessRate, @Price, @Amount);";

        using var command = new SqlCommand(sql, connection, transaction);
        AddParameter(command, "@Id");
        AddParameter(command, "@SequencialId");
        AddParameter(command, "@ItemId");
        AddParameter(command, "@NpcId");
        AddParameter(command, "@SuccessRate");
        AddParameter(command, "@Price");
        AddParameter(command, "@Amount");

        foreach (var record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@SequencialId"].Value = record.SequencialId;
            command.Parameters["@ItemId"].Value = record.ItemId;
            command.Parameters["@NpcId"].Value = record.NpcId;
            command.Parameters["@SuccessRate"].Value = record.SuccessRate;
            command.Parameters["@Price"].Value = record.Price;
            command.Parameters["@Amount"].Value = record.Amount;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ItemCraft] OFF;");
    }

    /// <summary>
    /// Material rows carry ItemCraftId values assigned during parsing, and those match the craft
    /// Ids written just before.
    /// </summary>
    private static void InsertItemCraftMaterial(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<ItemCraftMaterialRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ItemCraftMaterial] ON;");
        const string sql = @"
INSERT INTO [Asset].[ItemCraftMaterial]
([Id], [ItemId], [Amount], [ItemCraftId])
VALUES
(@Id, @ItemId, @Amount, @ItemCraftId);";

        using var command = new SqlCommand(sql, connection, transaction);
        AddParameter(command, "@Id");
        AddParameter(command, "@ItemId");
        AddParameter(command, "@Amount");
        AddParameter(command, "@ItemCraftId");

        foreach (var record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@ItemId"].Value = record.ItemId;
            command.Parameters["@Amount"].Value = record.Amount;
            command.Parameters["@ItemCraftId"].Value = record.ItemCraftId;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ItemCraftMaterial] OFF;");
    }

    /// <summary>
    /// Roll rows are written before InsertAccessoryRollStatus, whose rows store these Ids in
    /// AccessoryRollAssetId.
    /// </summary>
    private static void InsertAccessoryRoll(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<AccessoryRollRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[AccessoryRoll] ON;");
        const string sql = @"
INSERT INTO [Asset].[AccessoryRoll]
([Id], [ItemId], [StatusAmount], [RerollAmount])
VALUES
(@Id, @ItemId, @StatusAmount, @RerollAmount);";

        using var command = new SqlCommand(sql, connection, transaction);
        AddParameter(command, "@Id");
        AddParameter(command, "@ItemId");
        AddParameter(command, "@StatusAmount");
        AddParameter(command, "@RerollAmount");

        foreach (var record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@ItemId"].Value = record.ItemId;
            command.Parameters["@StatusAmount"].Value = record.StatusAmount;
            command.Parameters["@RerollAmount"].Value = record.RerollAmount;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[AccessoryRoll] OFF;");
    }

    /// <summary>
    /// Status rows reference roll Ids that InsertAccessoryRoll has already written in the same
    /// transaction.
    /// </summary>
    private static void InsertAccessoryRollStatus(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<AccessoryRollStatusRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[AccessoryRollStatus] ON;");
        const string sql = @"
INSERT INTO [Asset].[AccessoryRollStatus]
([Id], [Type], [MinValue], [MaxValue], [AccessoryRollAssetId])
VALUES
(@Id, @Type, @MinValue, @MaxValue, @AccessoryRollAssetId);";

        using var command = new SqlCommand(sql, connection, transaction);
        AddParameter(command, "@Id");
        AddParameter(command, "@Type");
        AddParameter(command, "@MinValue");
        AddParameter(command, "@MaxValue");
        AddParameter(command, "@AccessoryRollAssetId");

        foreach (var record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@Type"].Value = record.Type;
            command.Parameters["@MinValue"].Value = record.MinValue;
            command.Parameters["@MaxValue"].Value = record.MaxValue;
            command.Parameters["@AccessoryRollAssetId"].Value = record.AccessoryRollAssetId;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[AccessoryRollStatus] OFF;");
    }

    /// <summary>
    /// Writes the Xai rows last; no other table in this import stores their Ids.
    /// </summary>
    private static void InsertXai(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<XaiRecord> records)
    {
        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Xai] ON;");
        const string sql = @"
INSERT INTO [Asset].[Xai]
([Id], [ItemId], [XGauge], [XCrystals])
VALUES
(@Id, @ItemId, @XGauge, @XCrystals);";

        using var command = new SqlCommand(sql, connection, transaction);
        AddParameter(command, "@Id");
        AddParameter(command, "@ItemId");
        AddParameter(command, "@XGauge");
        AddParameter(command, "@XCrystals");

        foreach (var record in records)
        {
            command.Parameters["@Id"].Value = record.Id;
            command.Parameters["@ItemId"].Value = record.ItemId;
            command.Parameters["@XGauge"].Value = record.XGauge;
            command.Parameters["@XCrystals"].Value = record.XCrystals;
            command.ExecuteNonQuery();
        }

        ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[Xai] OFF;");
    }

    /// <summary>
    /// Throws on the first value already seen: for example, 10, 11, 10 fails at the third value.
    /// The message does not say which value repeated. An empty sequence passes.
    /// </summary>
    private static void EnsureUnique(IEnumerable<int> values, string errorMessage)
    {
        var seen = new HashSet<int>();
        foreach (int value in values)
        {
            if (!seen.Add(value))
            {
                throw new InvalidOperationException(errorMessage);
            }
        }
    }

    /// <summary>
    /// Returns the element text with surrounding whitespace trimmed, so an element that is present
    /// but empty yields an empty string rather than an error. Only the first child with that name
    /// is read.
    /// </summary>
    private static string ReadRequiredString(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        return element.Value.Trim();
    }

    /// <summary>
    /// Parses with invariant culture and NumberStyles.Integer. Surrounding whitespace and a leading
    /// sign are accepted, but thousands separators, decimals and empty text are rejected. Values
    /// outside the int range also fail the parse and throw.
    /// </summary>
    private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Applies the same rules as ReadRequiredInt over the long range; used for the fields stored as
    /// long.
    /// </summary>
    private static long ReadRequiredLong(XElement parent, string elementName, string recordContext)
    {
        var element = parent.Element(elementName);
        if (element == null)
        {
            throw new InvalidOperationException($"{recordContext} is missing required field '{elementName}'.");
        }

        if (!long.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value))
        {
            throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
        }

        return value;
    }

    /// <summary>
    /// Accepts 0 through 255 inclusive; callers cast to byte only after this check.
    /// </summary>
    private static void ValidateByteRange(int value, string fieldName, string recordContext)
    {
        if (value is < 0 or > byte.MaxValue)
        {
            throw new InvalidOperationException($"{recordContext} has out-of-range byte value in '{fieldName}': '{value}'.");
        }
    }

    /// <summary>
    /// Accepts -32768 through 32767 inclusive; callers cast to short only after this check.
    /// </summary>
    private static void ValidateShortRange(int value, string fieldName, string recordContext)
    {
        if (value is < short.MinValue or > short.MaxValue)
        {
            throw new InvalidOperationException($"{recordContext} has out-of-range short value in '{fieldName}': '{value}'.");
        }
    }

    /// <summary>
    /// Runs a single-value query inside the transaction and converts the returned value to int;
    /// used here for COUNT(*) results.
    /// </summary>
    private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        object? result = command.ExecuteScalar();
        return Convert.ToInt32(result, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Creates and disposes a command for each call, always bound to the import transaction.
    /// </summary>
    private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
    {
        using var command = new SqlCommand(sql, connection, transaction);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Each parameter starts as DBNull with no SqlDbType set, so the type sent is inferred from the
    /// value assigned before each execution.
    /// </summary>
    private static void AddParameter(SqlCommand command, string name)
    {
        command.Parameters.Add(new SqlParameter(name, DBNull.Value));
    }

    /// <summary>
    /// Attempts to turn identity insert off and discards any exception. This runs inside a catch
    /// block, where the original error must still propagate and the rollback must still be
    /// attempted.
    /// </summary>
    private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction, string tableName)
    {
        try
        {
            ExecuteNonQuery(connection, transaction, $"SET IDENTITY_INSERT {tableName} OFF;");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Carries the six parsed lists from LoadPackage to the validation or import step, exposing
    /// them read-only.
    /// </summary>
    private sealed record ItemListPackage(
        IReadOnlyList<ItemInfoRecord> ItemInfo,
        IReadOnlyList<ItemCraftRecord> ItemCraft,
        IReadOnlyList<ItemCraftMaterialRecord> ItemCraftMaterials,
        IReadOnlyList<AccessoryRollRecord> AccessoryRoll,
        IReadOnlyList<AccessoryRollStatusRecord> AccessoryRollStatus,
        IReadOnlyList<XaiRecord> Xai);

    /// <summary>
    /// One row for [Asset].[ItemInfo]. Property names match the columns used in InsertItemInfo, and
    /// the short and byte properties hold values already range-checked during parsing.
    /// </summary>
    private sealed class ItemInfoRecord
    {
        /// <summary>
        /// 1-based position in ItemList.xml, written explicitly into the identity column.
        /// </summary>
        public int Id { get; init; }
        public int ItemId { get; init; }
        public string Name { get; init; } = string.Empty;
        public int Class { get; init; }
        public int Type { get; init; }
        public int TypeN { get; init; }
        public short ApplyValueMin { get; init; }
        public short ApplyValueMax { get; init; }
        public short ApplyElement { get; init; }
        public int Section { get; init; }
        public int SellType { get; init; }
        public int BoundType { get; init; }
        public int UseTimeType { get; init; }
        public long SkillCode { get; init; }
        public byte TamerMinLevel { get; init; }
        public byte TamerMaxLevel { get; init; }
        public byte DigimonMinLevel { get; init; }
        public byte DigimonMaxLevel { get; init; }
        public long SellPrice { get; init; }
        public int ScanPrice { get; init; }
        public int DigicorePrice { get; init; }
        public int EventPriceId { get; init; }
        public int EventPriceAmount { get; init; }
        public int UsageTimeMinutes { get; init; }
        public short Overlap { get; init; }
        public int Target { get; init; }
    }

    /// <summary>
    /// One craft row. Id is its 1-based position across all NPCs in ItemMaking.xml, and SuccessRate
    /// is SuccessPercentage divided by 100.
    /// </summary>
    private sealed class ItemCraftRecord
    {
        public int Id { get; init; }
        public int SequencialId { get; init; }
        public int ItemId { get; init; }
        public int NpcId { get; init; }
        public byte SuccessRate { get; init; }
        public long Price { get; init; }
        public int Amount { get; init; }
    }

    /// <summary>
    /// ItemCraftId holds the Id of the ItemCraftRecord whose Production contained this material.
    /// </summary>
    private sealed class ItemCraftMaterialRecord
    {
        public int Id { get; init; }
        public int ItemId { get; init; }
        public int Amount { get; init; }
        public int ItemCraftId { get; init; }
    }

    /// <summary>
    /// ItemId comes from AccessoryIndex, StatusAmount from GainOption and RerollAmount from
    /// ChangeableOptionNumber.
    /// </summary>
    private sealed class AccessoryRollRecord
    {
        public int Id { get; init; }
        public int ItemId { get; init; }
        public int StatusAmount { get; init; }
        public int RerollAmount { get; init; }
    }

    /// <summary>
    /// AccessoryRollAssetId holds the Id of the roll whose Item contained this option. Type is
    /// never 0, because such options are skipped while loading.
    /// </summary>
    private sealed class AccessoryRollStatusRecord
    {
        public int Id { get; init; }
        public int Type { get; init; }
        public int MinValue { get; init; }
        public int MaxValue { get; init; }
        public int AccessoryRollAssetId { get; init; }
    }

    /// <summary>
    /// XCrystals comes from MaxCrystal and XGauge from the XGauge element in ItemXai.xml.
    /// </summary>
    private sealed class XaiRecord
    {
        public int Id { get; init; }
        public int ItemId { get; init; }
        public int XGauge { get; init; }
        public short XCrystals { get; init; }
    }
}
