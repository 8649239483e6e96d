/*
 * Reads an XML file rooted at ExtraExchangeNPCs into five flat record lists and either reports
 * their counts or replaces five SQL Server tables with them. LoadPackage walks each NPC, its
 * ExtraExchangesId groups, their ExtraExchange entries and each entry's MaterialData and
 * SubMaterialData children. It numbers every list from 1 and stores the parent's assigned id in
 * each child, so the nesting becomes id links. ImportReplace does everything in one transaction:
 * it counts and deletes the existing rows child tables first, inserts the new rows parents first
 * with explicit ids, reseeds each identity, then commits.
 */
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

public static class ExtraEvolutionAssetImporter
{
	/// <summary>
	/// Parses the file through the same LoadPackage path as an import, so a file that passes here
	/// has already survived every parse and range check an import applies, without opening a
	/// connection. Only the five record counts are set.
	/// </summary>
	public static ExtraEvolutionImportSummary ValidateXml(string xmlPath)
	{
		var package = LoadPackage(xmlPath);
		return new ExtraEvolutionImportSummary
		{
			NpcRecordCount = package.Npcs.Count,
			InformationRecordCount = package.Information.Count,
			EvolutionRecordCount = package.Evolutions.Count,
			MaterialRecordCount = package.Materials.Count,
			RequiredRecordCount = package.Requireds.Count
		};
	}

	public static ExtraEvolutionImportSummary ImportReplace(string connectionString, string xmlPath)
	{
		var package = LoadPackage(xmlPath);
		// Without this guard an empty file would still delete every row from all five tables and
		// insert nothing.
		if (package.Npcs.Count == 0)
		{
			throw new InvalidOperationException("ExtraExchange.xml does not contain any ExtraExchangeNPC records.");
		}

		using var connection = new SqlConnection(connectionString);
		connection.Open();
		using var transaction = connection.BeginTransaction();
		try
		{
			// The counts are read inside the transaction just before the deletes and are returned
			// as the Deleted counts.
			var deletedRequiredCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[ExtraEvolutionRequired];");
			var deletedMaterialCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[ExtraEvolutionMaterial];");
			var deletedEvolutionCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[ExtraEvolution];");
			var deletedInformationCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[ExtraEvolutionInformation];");
			var deletedNpcCount = ExecuteScalarInt(connection, transaction, "SELECT COUNT(*) FROM [Asset].[ExtraEvolutionNpc];");

			// Child tables are cleared before the tables whose ids they hold (Required and
			// Material point at ExtraEvolution, which points at Information, which points at Npc).
			// Any foreign keys matching those links would reject a parent-first delete.
			ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[ExtraEvolutionRequired];");
			ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[ExtraEvolutionMaterial];");
			ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[ExtraEvolution];");
			ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[ExtraEvolutionInformation];");
			ExecuteNonQuery(connection, transaction, "DELETE FROM [Asset].[ExtraEvolutionNpc];");

			// Inserts run in the reverse order, parents first, so every stored link id already
			// exists when its child row arrives.
			InsertNpcs(connection, transaction, package.Npcs);
			InsertInformation(connection, transaction, package.Information);
			InsertEvolutions(connection, transaction, package.Evolutions);
			InsertMaterials(connection, transaction, package.Materials);
			InsertRequireds(connection, transaction, package.Requireds);

			// Rows were written with explicit ids 1..N, so reseeding to N makes the next automatic
			// id N+1. For example, three NPC records get ids 1, 2 and 3, the reseed sets 3, and a
			// later plain insert receives 4.
			ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[ExtraEvolutionNpc]', RESEED, {package.Npcs.Count});");
			ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[ExtraEvolutionInformation]', RESEED, {package.Information.Count});");
			ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[ExtraEvolution]', RESEED, {package.Evolutions.Count});");
			ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[ExtraEvolutionMaterial]', RESEED, {package.Materials.Count});");
			ExecuteNonQuery(connection, transaction, $"DBCC CHECKIDENT(N'[Asset].[ExtraEvolutionRequired]', RESEED, {package.Requireds.Count});");

			// The commit comes only after all five reseeds, so a failing reseed also rolls back
			// the deletes and inserts.
			transaction.Commit();

			// Each record goes in through one ExecuteNonQuery call, and any failure throws to the
			// catch, so a returned summary always means the full list counts were inserted.
			return new ExtraEvolutionImportSummary
			{
				NpcRecordCount = package.Npcs.Count,
				InformationRecordCount = package.Information.Count,
				EvolutionRecordCount = package.Evolutions.Count,
				MaterialRecordCount = package.Materials.Count,
				RequiredRecordCount = package.Requireds.Count,
				DeletedNpcCount = deletedNpcCount,
				DeletedInformationCount = deletedInformationCount,
				DeletedEvolutionCount = deletedEvolutionCount,
				DeletedMaterialCount = deletedMaterialCount,
				DeletedRequiredCount = deletedRequiredCount,
				InsertedNpcCount = package.Npcs.Count,
				InsertedInformationCount = package.Information.Count,
				InsertedEvolutionCount = package.Evolutions.Count,
				InsertedMaterialCount = package.Materials.Count,
				InsertedRequiredCount = package.Requireds.Count
			};
		}
		catch
		{
			// A failure inside an insert loop leaves that table's IDENTITY_INSERT on. Each call
			// swallows its own error, so the bare throw below still rethrows the original
			// exception.
			TryDisableIdentityInsert(connection, transaction, "[Asset].[ExtraEvolutionNpc]");
			TryDisableIdentityInsert(connection, transaction, "[Asset].[ExtraEvolutionInformation]");
			TryDisableIdentityInsert(connection, transaction, "[Asset].[ExtraEvolution]");
			TryDisableIdentityInsert(connection, transaction, "[Asset].[ExtraEvolutionMaterial]");
			TryDisableIdentityInsert(connection, transaction, "[Asset].[ExtraEvolutionRequired]");
			// Undoes the deletes and any inserts made so far, so the tables go back to their
			// earlier rows.
			transaction.Rollback();
			throw;
		}
	}

	/// <summary>
	/// Either returns a complete package or throws. Every rejected field or row aborts the whole
	/// load, so a half-read file never reaches the database.
	/// </summary>
	private static ExtraEvolutionPackage LoadPackage(string xmlPath)
	{
		if (!File.Exists(xmlPath))
		{
			throw new FileNotFoundException("ExtraExchange.xml not found.", xmlPath);
		}

		var document = XDocument.Load(xmlPath);
		var root = document.Root;
		// LocalName ignores any XML namespace on the root, so only the local element name has to
		// match.
		if (root == null || root.Name.LocalName != "ExtraExchangeNPCs")
		{
			throw new InvalidOperationException("ExtraExchange.xml root node must be <ExtraExchangeNPCs>.");
		}

		var npcs = new List<ExtraEvolutionNpcRecord>();
		var information = new List<ExtraEvolutionInformationRecord>();
		var evolutions = new List<ExtraEvolutionRecord>();
		var materials = new List<ExtraEvolutionMaterialRecord>();
		var requireds = new List<ExtraEvolutionRequiredRecord>();

		// The counters never reset per parent, so ids run across the whole file. Two NPCs with two
		// groups each give Information ids 1 and 2 to the first NPC and 3 and 4 to the second.
		var nextNpcId = 1;
		var nextInformationId = 1;
		var nextEvolutionId = 1;
		var nextMaterialId = 1;
		var nextRequiredId = 1;
		// The row and group indexes are 1-based and feed only the error-message context strings.
		var npcRowIndex = 0;

		// Only direct children with exactly this name are read; other sibling elements are skipped
		// without error.
		foreach (var npcElement in root.Elements("ExtraExchangeNPC"))
		{
			npcRowIndex++;
			// NpcId comes from the file and is not checked for duplicates; the assigned
			// currentNpcId is what child records link to.
			var npcId = ReadRequiredInt(npcElement, "NpcId", $"ExtraExchangeNPC row {npcRowIndex}");
			var currentNpcId = nextNpcId++;
			npcs.Add(new ExtraEvolutionNpcRecord
			{
				Id = currentNpcId,
				NpcId = npcId
			});

			var indexIdGroup = 0;
			foreach (var indexElement in npcElement.Elements("ExtraExchangesId"))
			{
				indexIdGroup++;
				// Contexts grow as the walk descends, e.g. "ExtraExchangeNPC row 2 (NpcId=500)
				// group 1 exchange 3 material 1", which locates the bad element in any exception
				// message.
				var recordContext = $"ExtraExchangeNPC row {npcRowIndex} (NpcId={npcId}) group {indexIdGroup}";
				var indexId = ReadRequiredInt(indexElement, "Id", recordContext);
				var currentInformationId = nextInformationId++;
				information.Add(new ExtraEvolutionInformationRecord
				{
					Id = currentInformationId,
					IndexId = indexId,
					ExtraNpcId = currentNpcId
				});

				var exchangeIndex = 0;
				foreach (var exchangeElement in indexElement.Elements("ExtraExchange"))
				{
					exchangeIndex++;
					var exchangeContext = $"{recordContext} exchange {exchangeIndex}";
					var requiredLevelRaw = ReadRequiredInt(exchangeElement, "RequiredLevel", exchangeContext);
					// The range check must come before the byte cast. The cast is unchecked, so
					// 300 would otherwise wrap silently to 44 instead of being rejected.
					if (requiredLevelRaw is < byte.MinValue or > byte.MaxValue)
					{
						throw new InvalidOperationException($"{exchangeContext} has out-of-range byte value in 'RequiredLevel': '{requiredLevelRaw}'.");
					}

					// This id becomes ExtraEvolutionId on the material and required rows read just
					// below.
					var currentEvolutionId = nextEvolutionId++;
					evolutions.Add(new ExtraEvolutionRecord
					{
						Id = currentEvolutionId,
						DigimonId = ReadRequiredInt(exchangeElement, "DigimonID", exchangeContext),
						RequiredLevel = (byte)requiredLevelRaw,
						Price = ReadRequiredLong(exchangeElement, "Price", exchangeContext),
						ExtraInfoId = currentInformationId
					});

					var materialIndex = 0;
					// Materials and sub-materials share one shape but go to separate lists with
					// separate id counters. An exchange with neither element adds no rows to
					// either list.
					foreach (var materialElement in exchangeElement.Elements("MaterialData"))
					{
						materialIndex++;
						var materialContext = $"{exchangeContext} material {materialIndex}";
						materials.Add(new ExtraEvolutionMaterialRecord
						{
							Id = nextMaterialId++,
							ItemId = ReadRequiredInt(materialElement, "ItemId", materialContext),
							Amount = ReadRequiredInt(materialElement, "ItemCount", materialContext),
							ExtraEvolutionId = currentEvolutionId
						});
					}

					var requiredIndex = 0;
					foreach (var requiredElement in exchangeElement.Elements("SubMaterialData"))
					{
						requiredIndex++;
						var requiredContext = $"{exchangeContext} required {requiredIndex}";
						requireds.Add(new ExtraEvolutionRequiredRecord
						{
							Id = nextRequiredId++,
							ItemId = ReadRequiredInt(requiredElement, "ItemId", requiredContext),
							Amount = ReadRequiredInt(requiredElement, "ItemCount", requiredContext),
							ExtraEvolutionId = currentEvolutionId
						});
					}
				}
			}
		}

		return new ExtraEvolutionPackage(npcs, information, evolutions, materials, requireds);
	}

	/// <summary>
	/// Each insert method builds one parameterized command, creates its parameters once and rebinds
	/// their values per record. SQL Server allows IDENTITY_INSERT on for only one table per
	/// session, so each method must switch it off before the next table's method switches it on.
	/// </summary>
	private static void InsertNpcs(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<ExtraEvolutionNpcRecord> records)
	{
		ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ExtraEvolutionNpc] ON;");
		using var command = new SqlCommand(@"
INSERT INTO [Asset].[ExtraEvolutionNpc]
([Id], [NpcId])
VALUES
(@Id, @NpcId);", connection, transaction);

		AddParameter(command, "@Id");
		AddParameter(command, "@NpcId");

		foreach (var item in records)
		{
			command.Parameters["@Id"].Value = item.Id;
			command.Parameters["@NpcId"].Value = item.NpcId;
			command.ExecuteNonQuery();
		}

		ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ExtraEvolutionNpc] OFF;");
	}

	/// <summary>
	/// Same pattern as InsertNpcs; ExtraNpcId carries the NPC record's assigned Id.
	/// </summary>
	private static void InsertInformation(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<ExtraEvolutionInformationRecord> records)
	{
		ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ExtraEvolutionInformation] ON;");
		using var command = new SqlCommand(@"
INSERT INTO [Asset].[ExtraEvolutionInformation]
([Id], [IndexId], [ExtraNpcId])
VALUES
(@Id, @IndexId, @ExtraNpcId);", connection, transaction);

		AddParameter(command, "@Id");
		AddParameter(command, "@IndexId");
		AddParameter(command, "@ExtraNpcId");

		foreach (var item in records)
		{
			command.Parameters["@Id"].Value = item.Id;
			command.Parameters["@IndexId"].Value = item.IndexId;
			command.Parameters["@ExtraNpcId"].Value = item.ExtraNpcId;
			command.ExecuteNonQuery();
		}

		ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ExtraEvolutionInformation] OFF;");
	}

	/// <summary>
	/// Same pattern; RequiredLevel was range-checked during loading, and Price is bound as a 64-bit
	/// value.
	/// </summary>
	private static void InsertEvolutions(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<ExtraEvolutionRecord> records)
	{
		ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ExtraEvolution] ON;");
		using var command = new SqlCommand(@"
INSERT INTO [Asset].[ExtraEvolution]
([Id], [DigimonId], [RequiredLevel], [Price], [ExtraInfoId])
VALUES
(@Id, @DigimonId, @RequiredLevel, @Price, @ExtraInfoId);", connection, transaction);

		AddParameter(command, "@Id");
		AddParameter(command, "@DigimonId");
		AddParameter(command, "@RequiredLevel");
		AddParameter(command, "@Price");
		AddParameter(command, "@ExtraInfoId");

		foreach (var item in records)
		{
			command.Parameters["@Id"].Value = item.Id;
			command.Parameters["@DigimonId"].Value = item.DigimonId;
			command.Parameters["@RequiredLevel"].Value = item.RequiredLevel;
			command.Parameters["@Price"].Value = item.Price;
			command.Parameters["@ExtraInfoId"].Value = item.ExtraInfoId;
			command.ExecuteNonQuery();
		}

		ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ExtraEvolution] OFF;");
	}

	/// <summary>
	/// Same pattern, linking each material to its ExtraEvolution row by assigned id.
	/// </summary>
	private static void InsertMaterials(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<ExtraEvolutionMaterialRecord> records)
	{
		ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ExtraEvolutionMaterial] ON;");
		using var command = new SqlCommand(@"
INSERT INTO [Asset].[ExtraEvolutionMaterial]
([Id], [ItemId], [Amount], [ExtraEvolutionId])
VALUES
(@Id, @ItemId, @Amount, @ExtraEvolutionId);", connection, transaction);

		AddParameter(command, "@Id");
		AddParameter(command, "@ItemId");
		AddParameter(command, "@Amount");
		AddParameter(command, "@ExtraEvolutionId");

		foreach (var item in records)
		{
			command.Parameters["@Id"].Value = item.Id;
			command.Parameters["@ItemId"].Value = item.ItemId;
			command.Parameters["@Amount"].Value = item.Amount;
			command.Parameters["@ExtraEvolutionId"].Value = item.ExtraEvolutionId;
			command.ExecuteNonQuery();
		}

		ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ExtraEvolutionMaterial] OFF;");
	}

	/// <summary>
	/// Same pattern as InsertMaterials but for the SubMaterialData rows.
	/// </summary>
	private static void InsertRequireds(SqlConnection connection, SqlTransaction transaction, IReadOnlyList<ExtraEvolutionRequiredRecord> records)
	{
		ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ExtraEvolutionRequired] ON;");
		using var command = new SqlCommand(@"
INSERT INTO [Asset].[ExtraEvolutionRequired]
([Id], [ItemId], [Amount], [ExtraEvolutionId])
VALUES
(@Id, @ItemId, @Amount, @ExtraEvolutionId);", connection, transaction);

		AddParameter(command, "@Id");
		AddParameter(command, "@ItemId");
		AddParameter(command, "@Amount");
		AddParameter(command, "@ExtraEvolutionId");

		foreach (var item in records)
		{
			command.Parameters["@Id"].Value = item.Id;
			command.Parameters["@ItemId"].Value = item.ItemId;
			command.Parameters["@Amount"].Value = item.Amount;
			command.Parameters["@ExtraEvolutionId"].Value = item.ExtraEvolutionId;
			command.ExecuteNonQuery();
		}

		ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT [Asset].[ExtraEvolutionRequired] OFF;");
	}

	/// <summary>
	/// Uses the first child with the given name. Value joins all descendant text.
	/// NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -5 " parses. An
	/// empty element or a value beyond int range such as "3000000000" fails the parse and raises
	/// the invalid-value error.
	/// </summary>
	private static int ReadRequiredInt(XElement parent, string elementName, string recordContext)
	{
		var element = parent.Element(elementName);
		if (element == null)
		{
			throw new InvalidOperationException(recordContext + " is missing required field '" + elementName + "'.");
		}

		if (!int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue))
		{
			throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
		}

		return parsedValue;
	}

	/// <summary>
	/// Same rules as ReadRequiredInt but 64-bit, so "3000000000" is accepted here.
	/// </summary>
	private static long ReadRequiredLong(XElement parent, string elementName, string recordContext)
	{
		var element = parent.Element(elementName);
		if (element == null)
		{
			throw new InvalidOperationException(recordContext + " is missing required field '" + elementName + "'.");
		}

		if (!long.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue))
		{
			throw new InvalidOperationException($"{recordContext} has invalid integer value in '{elementName}': '{element.Value}'.");
		}

		return parsedValue;
	}

	/// <summary>
	/// Used only for COUNT(*) results, which come back as a single integer value.
	/// </summary>
	private static int ExecuteScalarInt(SqlConnection connection, SqlTransaction transaction, string sql)
	{
		using var command = new SqlCommand(sql, connection, transaction);
		var value = command.ExecuteScalar();
		return Convert.ToInt32(value, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Every command is bound to the open transaction; SqlClient rejects commands on a connection
	/// with a pending local transaction unless that transaction is set on them.
	/// </summary>
	private static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string sql)
	{
		using var command = new SqlCommand(sql, connection, transaction);
		command.ExecuteNonQuery();
	}

	/// <summary>
	/// Parameters start as DBNull with no explicit type, so each one takes its SQL type from the
	/// value assigned before execution.
	/// </summary>
	private static void AddParameter(SqlCommand command, string name)
	{
		command.Parameters.Add(new SqlParameter(name, DBNull.Value));
	}

	/// <summary>
	/// Runs only on the failure path; when the table's IDENTITY_INSERT was already off, the
	/// statement is a no-op.
	/// </summary>
	private static void TryDisableIdentityInsert(SqlConnection connection, SqlTransaction transaction, string tableName)
	{
		try
		{
			ExecuteNonQuery(connection, transaction, "SET IDENTITY_INSERT " + tableName + " OFF;");
		}
		catch
		{
			// Best effort cleanup after an import failure.
		}
	}

	/// <summary>
	/// Each list is in id order, so the record at index i has Id i + 1; the reseed values in
	/// ImportReplace depend on this.
	/// </summary>
	private sealed record ExtraEvolutionPackage(
		List<ExtraEvolutionNpcRecord> Npcs,
		List<ExtraEvolutionInformationRecord> Information,
		List<ExtraEvolutionRecord> Evolutions,
		List<ExtraEvolutionMaterialRecord> Materials,
		List<ExtraEvolutionRequiredRecord> Requireds);

	private sealed class ExtraEvolutionNpcRecord
	{
		public int Id { get; init; }
		public int NpcId { get; init; }
	}

	private sealed class ExtraEvolutionInformationRecord
	{
		public int Id { get; init; }
		public int IndexId { get; init; }
		/// <summary>
		/// Holds the assigned Id of the parent NPC record, not the NpcId read from the file.
		/// </summary>
		public int ExtraNpcId { get; init; }
	}

	private sealed class ExtraEvolutionRecord
	{
		public int Id { get; init; }
		public int DigimonId { get; init; }
		public byte RequiredLevel { get; init; }
		public long Price { get; init; }
		/// <summary>
		/// Holds the assigned Id of the parent Information record, not its IndexId.
		/// </summary>
		public int ExtraInfoId { get; init; }
	}

	private sealed class ExtraEvolutionMaterialRecord
	{
		public int Id { get; init; }
		public int ItemId { get; init; }
		public int Amount { get; init; }
		/// <summary>
		/// Holds the assigned Id of the ExtraEvolution record this material belongs to.
		/// </summary>
		public int ExtraEvolutionId { get; init; }
	}

	private sealed class ExtraEvolutionRequiredRecord
	{
		public int Id { get; init; }
		public int ItemId { get; init; }
		public int Amount { get; init; }
		/// <summary>
		/// Holds the assigned Id of the ExtraEvolution record this SubMaterialData row belongs to.
		/// </summary>
		public int ExtraEvolutionId { get; init; }
	}
}
