using DatabaseObjects;
using Scripting;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace DataCompare
{
	public class DataReaderFactory : IDataReaderFactory
	{
		/// <summary>
		/// The connection must already be open; each reader created here runs on it and is disposed
		/// by the caller.
		/// </summary>
		public DataReaderFactory(DbConnection connection)
		{
			Connection = connection;
		}

		private DbConnection Connection { get; }

		/// <remarks>
		/// Ordering contract: text-typed sort columns are sorted under "C" (byte order) and all sort
		/// columns with NULLs first, so the streaming diff cursors see the same sequence as the client comparer.
		/// </remarks>
		public DataReaderInfo Create(IRelation relation, IList<ColumnName> sortColumns, IList<string> excludeColumns = null)
		{
			excludeColumns = excludeColumns ?? new List<string>();
			// Excluded columns leave the SELECT list but not the ORDER BY; sort columns are
			// applied as given.
			var columns = relation.Columns.Where(c => !excludeColumns.Contains(c.Name, System.StringComparer.OrdinalIgnoreCase)).ToList();
			var columnNames = columns.Select(c => NameUtils.GetName(c.Name));
			var sortColumnNames = sortColumns.Select(s => NameUtils.GetName(s.Name)).ToList();
			// Data types per column (by name) so the per-column NULLS FIRST decision can key off the data type, not the name
			var dataTypesByName = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
			// Built from all columns, excluded ones included, so every sort column keeps its type
			// lookup.
			foreach (var c in relation.Columns)
			{
				dataTypesByName[c.Name] = c.DataType;
			}
			// List columns in a consistent sort order across database sources
			// NOTE: NULLS FIRST is REQUIRED for the streaming comparison algorithm to work correctly
			// Text-typed sort columns also get COLLATE "C": the PostgreSQL default database collation
			// is ICU (for example en-US/IGNORE_ACCENTS), and plain "ORDER BY" ties case/spacing
			// differences in that ICU order. The streaming SQL-SQL comparison needs rows in a strict,
			// unique total order that matches the client comparer, which is byte order.
			var orderByColumnNames = sortColumns.Select(s =>
			{
				var name = NameUtils.GetName(s.Name);
				// A sort column absent from the relation gets no collation, only NULLS FIRST.
				dataTypesByName.TryGetValue(s.Name, out var dataType);
				var collation = IsTextualType(dataType) ? " COLLATE \"C\"" : string.Empty;
				// A text key yields <name> COLLATE "C" NULLS FIRST, an integer key just <name>
				// NULLS FIRST.
				return name + collation + " NULLS FIRST";
			});
			var simpleName = NameUtils.GetName(relation);
			var command = Connection.CreateCommand();
			command.CommandText = $@"SELECT {string.Join<string>(',', columnNames)} FROM {simpleName} ORDER BY {string.Join<string>(',', orderByColumnNames)};";
			return new DataReaderInfo()
			{
				DataReader = command.ExecuteReader(),
				Command = command.CommandText,
				// Provide actual underlying ADO.NET / PostgreSQL data type to consumers so the type summary can use server types instead of inferring from values
				SelectColumns = columns.Select(c => new ColumnInfo { Name = NameUtils.GetName(c.Name), DataType = c.DataType }).ToList(),
				SortColumns = sortColumnNames
			};
		}

		// Textual information_schema data types whose default server ordering is ICU (so the path must add
		// COLLATE "C" when used as ORDER BY keys). Matched case-insensitively. Name covers the citext/pg_catalog-name family;
		// character/text cover text/varchar/char aliases.
		internal static bool IsTextualType(string dataType)
		{
			// Null or blank types are not textual; others are trimmed and matched whole, ignoring
			// case, so " VARCHAR " matches.
			return !string.IsNullOrWhiteSpace(dataType) && s_TextualTypes.Contains(dataType.Trim());
		}

		private static readonly HashSet<string> s_TextualTypes = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
		{
			"text", "character", "character varying", "varchar", "char", "bpchar", "citext", "name"
		};
	}

	/// <summary>Combine reader with PostgreSQL command</summary>
	public class DataReaderInfo
	{
		public DataReaderInfo()
		{
		}

		// Provide a parameterized constructor to support tests and callers that create DataReaderInfo with a sort column count
		public DataReaderInfo(System.Data.IDataReader dataReader, int sortColumnCount)
		{
			DataReader = dataReader;
			// Initialize SortColumns with the provided size so consumers can add entries if needed
			SortColumns = new List<string>(sortColumnCount);
		}

		public System.Data.IDataReader DataReader { get; set; }
		public string Command { get; set; }
		public List<ColumnInfo> SelectColumns { get; set; }
		public List<string> SortColumns { get; set; }
	}

	public class ColumnInfo
	{
		public string Name { get; set; }
		public string DataType { get; set; }
	}
}
