/*
 * Renders a CREATE TABLE script for an ITable directly as text lines, without going through
 * parse-tree builders. Write collects the column and table-constraint entries first. It then adds
 * the opening line, inheritance, storage, partitioning and tablespace clauses, and appends the
 * terminator. After that come optional CLUSTER ON, owner, grant and comment statements, each group
 * preceded by a blank line. WriteColumn and ColumnType are internal, so other code can render
 * single column definitions with spaced parentheses or a different precision separator.
 * ScriptingOptions flags decide which optional parts appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Create.Table
{

	/// <summary>
	/// Clean SQL composition for <see cref="ITable"/>, bypassing the generic parse-tree
	/// layout pipeline. Produces the PostgreSQL "pg_dump style": one column per line with
	/// 4-space indentation, parentheses on their own lines, inline column constraints and
	/// one metadata statement per line.
	/// </summary>
	public static class CreateTableSqlWriter
	{

		/// <summary>
		/// Shared by every ColumnType call to obtain the base type name of a column.
		/// </summary>
		private static readonly DataTypeBuilder s_DataType = new DataTypeBuilder();

		public static string Write(ITable table, ScriptingOptions options)
		{
			// A null options argument falls back to default ScriptingOptions, so callers may pass
			// null.
			options ??= new ScriptingOptions();

			var lines = new List<string>();

			var createLine = "CREATE TABLE " + NameUtils.GetName(table);
			if (!string.IsNullOrWhiteSpace(table.OfType))
			{
				createLine += " OF " + table.OfType;
			}
			lines.Add(createLine);

			lines.Add("(");

			// Pre-compute the column and constraint entries so separators are handled correctly.
			var entries = new List<string>();
			// Only scriptable columns become entries, ordered by Name or by Position depending on
			// OrderColumnsByName. A null Columns list yields no column entries, leaving only
			// constraints between the parentheses.
			var columns = (table.Columns ?? new List<IColumn>()).Where(c => c.IsScriptable);
			columns = options.OrderColumnsByName ? columns.OrderBy(c => c.Name) : columns.OrderBy(c => c.Position);
			foreach (var col in columns)
			{
				entries.Add(WriteColumn(col));
			}
			// Table constraints come after all columns, so they share the same comma handling.
			entries.AddRange(WriteTableConstraints(table, options));

			// Every entry except the last gets a trailing comma: with entries a, b and c the lines
			// read "    a,", "    b," and "    c".
			for (var i = 0; i < entries.Count; i++)
			{
				lines.Add("    " + entries[i] + (i < entries.Count - 1 ? "," : ""));
			}

			lines.Add(")");

			if (table.ParentTables != null && table.ParentTables.Count > 0)
			{
				lines.Add("INHERITS ( " + string.Join(", ", table.ParentTables.Select(p => NameUtils.GetName(p))) + " )");
			}

			if (table.StorageParameters != null && table.StorageParameters.Count > 0)
			{
				lines.Add("WITH ( " + string.Join(", ", table.StorageParameters.Select(p => p.Name + " = " + p.Value)) + " )");
			}

			if (!options.IgnorePartitions)
			{
				if (table.PartitionedTableOptions?.ColumnNames != null && table.PartitionedTableOptions.ColumnNames.Count > 0)
				{
					lines.Add("PARTITION BY " + PartitionMethod(table.PartitionedTableOptions.PartitionedBy) + " ( " + string.Join(", ", table.PartitionedTableOptions.ColumnNames.Select(c => NameUtils.GetName(c.Name))) + " )");
				}
			}

			// Computed apart from IgnorePartitions, so a table with partition columns never gets a
			// TABLESPACE line, even when its PARTITION BY line was suppressed.
			var isPartitioned = table.PartitionedTableOptions?.ColumnNames != null && table.PartitionedTableOptions.ColumnNames.Count > 0;
			if (!options.IgnoreTablespace && !string.IsNullOrWhiteSpace(table.Tablespace) && !isPartitioned)
			{
				lines.Add("TABLESPACE " + NameUtils.GetName(table.Tablespace));
			}

			// Attach the statement terminator to the end of the last parenthesised/trailing line.
			lines[lines.Count - 1] += ";";

			if (!string.IsNullOrWhiteSpace(table.ClusteredOnIndex))
			{
				lines.Add("");
				lines.Add("ALTER TABLE " + NameUtils.GetName(table) + " CLUSTER ON " + NameUtils.GetName(table.ClusteredOnIndex) + ";");
			}

			if (!options.IgnoreOwner)
			{
				lines.Add("");
				// The owner is appended as stored, without passing through NameUtils.GetName.
				lines.Add("ALTER TABLE " + NameUtils.GetName(table) + " OWNER TO " + table.Owner + ";");
			}

			// Grants are gathered first so the separating blank line is added only when at least
			// one GRANT exists.
			if (!options.IgnorePrivileges)
			{
				var privilegeLines = new List<string>();
				foreach (var objectAcl in table.Privileges ?? new List<ObjectAcl>())
				{
					privilegeLines.Add("GRANT " + string.Join(", ", objectAcl.Privileges.Select(p => p.Name)) + " ON TABLE " + NameUtils.GetName(table) + " TO " + NameUtils.GetName(objectAcl.Grantee) + " ;");
				}

				foreach (var col in (table.Columns ?? new List<IColumn>()).Where(c => c.IsScriptable))
				{
					foreach (var objectAcl in col.Privileges ?? new List<ObjectAcl>())
					{
						// Each privilege in a column ACL carries the rendered column name in
						// parentheses, so SELECT and UPDATE on column c become GRANT SELECT ( c ),
						// UPDATE ( c ) ON TABLE ...
						privilegeLines.Add("GRANT " + string.Join(", ", objectAcl.Privileges.Select(p => p.Name + " ( " + NameUtils.GetName(col) + " )")) + " ON TABLE " + NameUtils.GetName(table) + " TO " + NameUtils.GetName(objectAcl.Grantee) + " ;");
					}
				}

				if (privilegeLines.Count > 0)
				{
					lines.Add("");
					lines.AddRange(privilegeLines);
				}
			}

			if (!string.IsNullOrWhiteSpace(table.Comment))
			{
				lines.Add("");
				// Single quotes in the comment are doubled so the literal stays closed: it's
				// becomes it''s.
				lines.Add("COMMENT ON TABLE " + NameUtils.GetName(table) + " IS '" + table.Comment.Replace("'", "''") + "' ;");
			}

			// Column comments follow the stored order of Columns, whatever OrderColumnsByName
			// says.
			foreach (var col in (table.Columns ?? new List<IColumn>()).Where(c => c.IsScriptable && !string.IsNullOrWhiteSpace(c.Comment)))
			{
				lines.Add("");
				lines.Add("COMMENT ON COLUMN " + NameUtils.GetName(table) + "." + NameUtils.GetName(col.Name) + " IS '" + col.Comment.Replace("'", "''") + "' ;");
			}

			return string.Join(Environment.NewLine, lines);
		}

		/// <summary>
		/// Builds the inline definition for a single column (shared with the LIKE clause).
		/// </summary>
		internal static string WriteColumn(IColumn col, bool spacedTypeParens = false, string precisionComma = ",")
		{
			var parts = new List<string> { NameUtils.GetName(col.Name), ColumnType(col, spacedTypeParens, precisionComma) };

			// Serial columns omit NOT NULL and DEFAULT, leaving both to the serial type.
			if (!col.AllowsNull && !col.IsSerial)
			{
				parts.Add("NOT NULL");
			}

			if (col.Collatable && !string.IsNullOrWhiteSpace(col.Collation))
			{
				parts.Add("COLLATE " + col.Collation);
			}

			// A generated column's Default holds its generation expression, which is emitted
			// further down as GENERATED ALWAYS AS ( ... ) STORED instead of as a DEFAULT.
			if (!col.IsGenerated && !col.IsSerial && !string.IsNullOrWhiteSpace(col.Default))
			{
				parts.Add("DEFAULT " + col.Default);
			}

			if (col.IdentityCol != IdentityColType.None)
			{
				// Any IdentityCol value other than GeneratedAlways is written as BY DEFAULT.
				var always = col.IdentityCol == IdentityColType.GeneratedAlways ? "ALWAYS" : "BY DEFAULT";
				parts.Add("GENERATED " + always + " AS IDENTITY");
			}

			if (col.IsGenerated)
			{
				parts.Add("GENERATED ALWAYS AS ( " + col.Default + " ) STORED");
			}

			return string.Join(" ", parts);
		}

		/// <summary>
		/// Builds the data type of a column, including its length, precision and array dimensions.
		/// </summary>
		internal static string ColumnType(IColumn col, bool spacedParens = false, string precisionComma = ",")
		{
			var t = s_DataType.GetDataTypeName(col);
			var openParen = spacedParens ? " ( " : "(";
			var closeParen = spacedParens ? " )" : ")";

			// Length takes precedence over precision, and precision and scale are skipped for
			// arrays and time types. Example: precision 10 and scale 2 give name(10,2), or name (
			// 10,2 ) with spacedParens.
			if (col.HasLength)
			{
				t += openParen + col.MaxLength + closeParen;
			}
			else if (col.HasPrecision && !col.IsArray && !DataType.IsTimeType(col.DataType))
			{
				t += openParen + col.Precision + precisionComma + col.Scale + closeParen;
			}

			if (col.IsArray)
			{
				// One bracket pair is added per dimension: NumDimensions 2 gives [][], or " [ ] [
				// ]" when spaced.
				var brackets = spacedParens ? " [ ]" : "[]";
				for (var i = 0; i < col.NumDimensions; i++)
				{
					t += brackets;
				}
			}

			return t;
		}

		/// <summary>
		/// Yields lazily in a fixed order: the primary key (only if it has columns), then check
		/// constraints, then unique constraints. A null list yields nothing.
		/// </summary>
		private static IEnumerable<string> WriteTableConstraints(ITable table, ScriptingOptions options)
		{
			if (table.PrimaryKeyConstraint?.Columns != null && table.PrimaryKeyConstraint.Columns.Count > 0)
			{
				yield return "CONSTRAINT " + NameUtils.GetName(table.PrimaryKeyConstraint.Name) + " PRIMARY KEY ( " + Cols(table.PrimaryKeyConstraint.Columns) + " )";
			}

			foreach (var checkConstraint in table.CheckConstraints ?? new List<ICheckConstraint>())
			{
				yield return "CONSTRAINT " + NameUtils.GetName(checkConstraint.Name) + " CHECK ( " + checkConstraint.Expression + " )";
			}

			foreach (var uniqueConstraint in table.UniqueConstraints ?? new List<IUniqueConstraint>())
			{
				var constraint = "CONSTRAINT " + NameUtils.GetName(uniqueConstraint.Name) + " UNIQUE ( " + Cols(uniqueConstraint.Columns) + " )";

				// The index tablespace is dropped under IgnoreTablespace, just like the
				// table-level TABLESPACE line.
				if (!options.IgnoreTablespace && !string.IsNullOrWhiteSpace(uniqueConstraint.IndexTablespace))
				{
					constraint += " USING INDEX TABLESPACE " + uniqueConstraint.IndexTablespace;
				}

				yield return constraint;
			}
		}

		private static string Cols(IEnumerable<IColumnName> cols)
		{
			return string.Join(", ", cols.Select(c => NameUtils.GetName(c.Name)));
		}

		private static string PartitionMethod(PartitionedBy by)
		{
			switch (by)
			{
				case PartitionedBy.List:
					return "LIST";
				case PartitionedBy.Hash:
					return "HASH";
				// Any value other than List or Hash, including values not listed here, maps to
				// RANGE.
				default:
					return "RANGE";
			}
		}

	}

}
