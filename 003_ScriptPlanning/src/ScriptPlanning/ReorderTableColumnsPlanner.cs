using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.ParseTree;
using Scripting.Statements.Create.Table;
using System.Linq;
using System.Text;

namespace ScriptPlanning;

using Comparison;

/// <summary>
/// Handles column reordering by emitting a script that recreates the table under a temporary
/// name with the correct column order, then renames it to the original name.
/// 1. Create table variant with the correct column order
/// 2. Copy data from the existing table into the new one
/// 3. Drop the old table
/// 4. Add all constraints to the new table
/// 5. Rename the new table to the original name
/// </summary>
public class ReorderTableColumnsPlanner : IAlterPlanner<ITable>
{
	/// <summary>
	/// Emits one statement only when a column Position difference exists and the relative order of
	/// the columns present on both sides really differs.
	/// </summary>
	public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
	{
		var hasColumnOrderingDifference = tableComparison.SubComparisons.Any(
			s => s.ComparisonObjectType == ComparisonObjectType.Column
				&& s.Differences.Any(d => d.Status == DiffStatus.Different
					&& d.DifferenceProperty == DifferenceProperty.Position));

		// A column on one side only shifts the others' positions: only the shared columns' order needs a rebuild
		var xNames = tableComparison.X.Columns.OrderBy(c => c.Position).Select(c => c.Name).ToList();
		var yNames = tableComparison.Y.Columns.OrderBy(c => c.Position).Select(c => c.Name).ToList();
		// Intersect keeps the order of its first sequence, so both orders of the shared names are
		// compared. Example: X = a,b,c and Y = a,c give a,c and a,c, so no rebuild.
		if (!hasColumnOrderingDifference || xNames.Intersect(yNames).SequenceEqual(yNames.Intersect(xNames))) return;

		// The table being deployed to is rebuilt, and the other side supplies the column order and
		// constraints.
		var existingTable = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
		var desiredTable = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.X : tableComparison.Y;
		var statement = BuildMigrationSql(existingTable, desiredTable);

		var nodeFactory = new NodeFactory();
		// The whole migration SQL is carried as one terminal under a COMMENT clause, not as a
		// parsed statement tree.
		var comment = nodeFactory.CreateClause(NonTerminalType.COMMENT);
		comment.AddChild(nodeFactory.CreateTerminal(statement));

		var scriptStatement = new ScriptStatement(
			comment,
			StatementType.ReorderTableColumns);

		script.AddScriptStatement(scriptStatement, existingTable, tableComparison);
	}

	private static string BuildMigrationSql(ITable existingTable, ITable desiredTable)
	{
		// The temporary table takes the existing name plus a fixed suffix in the same schema.
		// CREATE fails if a table of that name already exists there.
		string tempName = $"{existingTable.Name}_pgc_reorder";
		string qualifiedTempName = NameUtils.GetName(existingTable.SchemaName, tempName);
		string qualifiedExistingName = NameUtils.GetName(existingTable);

		// Columns in the desired order (skip non-scriptable)
		var orderedColumns = desiredTable.Columns
			.Where(c => c.IsScriptable)
			.OrderBy(c => c.Position)
			.ToList();

		// Columns that are copied by the INSERT (skip generated columns,
		// those are rendered as GENERATED ALWAYS)
		var createTableColumns = orderedColumns
			.Where(c => !c.IsGenerated)
			.ToList();

		// The same list feeds both INSERT and SELECT, so data is matched by column name, not
		// position. Generated columns are left out because PostgreSQL rejects explicit values for
		// them.
		var columnList = string.Join(", ", createTableColumns.Select(c => NameUtils.GetName(c.Name)));

		var columnDefs = string.Join(",\n", orderedColumns.Select(c => "    " + RenderColumnDef(c)));

		// Final table name: the existing table's name
		string finalTableName = NameUtils.GetName(existingTable.Name);

		var sb = new StringBuilder();

		// Phase 1: Create new table with correct column order
		sb.AppendLine($"CREATE TABLE {qualifiedTempName} (");
		sb.AppendLine(columnDefs);
		sb.AppendLine(");");
		sb.AppendLine();

		// Phase 2: Copy data
		sb.AppendLine($"INSERT INTO {qualifiedTempName} ({columnList})");
		// Without this clause PostgreSQL rejects explicit values for a GENERATED ALWAYS identity
		// column.
		if (createTableColumns.Any(c => c.IdentityCol == IdentityColType.GeneratedAlways))
		{
			sb.AppendLine("OVERRIDING SYSTEM VALUE");
		}
		sb.AppendLine($"SELECT {columnList}");
		sb.AppendLine($"FROM {qualifiedExistingName};");
		sb.AppendLine();

		// Advance identity/serial sequences past the copied values
		foreach (var col in createTableColumns.Where(c => c.IdentityCol == IdentityColType.GeneratedAlways
			|| c.IdentityCol == IdentityColType.GeneratedByDefault || c.IsSerial))
		{
			// Quotes are doubled because these names are embedded in SQL string literals.
			var tableLiteral = qualifiedTempName.Replace("'", "''");
			var columnLiteral = col.Name.Replace("'", "''");
			// Example: rows copied with ids 1 to 500 set the sequence to 500, so the next value is
			// 501.
			sb.AppendLine($"SELECT setval(pg_get_serial_sequence('{tableLiteral}', '{columnLiteral}'), MAX({NameUtils.GetName(col.Name)})) FROM {qualifiedTempName};");
			sb.AppendLine();
		}

		// Phase 3: Drop old table
		sb.AppendLine($"DROP TABLE {qualifiedExistingName};");
		sb.AppendLine();

		// Phase 4: ALTER new table to add all constraints
		foreach (var constraintStatement in RenderAlterTableConstraints(qualifiedTempName, desiredTable))
		{
			sb.AppendLine(constraintStatement);
			sb.AppendLine();
		}

		// Phase 5: Rename to original name
		sb.Append($"ALTER TABLE {qualifiedTempName} RENAME TO {finalTableName};");

		return sb.ToString();
	}

	// ---------------------------------------------------------------------
	// Post-CREATE constraint rendering (used by Phase 4 ALTER TABLE statements):
	//   ALTER TABLE <table> ADD CONSTRAINT <name> <definition>;
	// ---------------------------------------------------------------------

	private static IEnumerable<string> RenderAlterTableConstraints(string qualifiedTable, ITable table)
	{
		// Order: PK, UNIQUE, CHECK, FK; each ALTER TABLE is self-contained
		if (table.PrimaryKeyConstraint != null)
		{
			// The primary key and unique keys come before foreign keys, so a self-referencing
			// foreign key finds its referenced key already present.
			yield return $"ALTER TABLE {qualifiedTable} ADD {RenderPrimaryKey(table.PrimaryKeyConstraint)};";
		}

		if (table.UniqueConstraints != null)
		{
			foreach (var uc in table.UniqueConstraints)
			{
				yield return $"ALTER TABLE {qualifiedTable} ADD {RenderUniqueConstraint(uc)};";
			}
		}

		if (table.CheckConstraints != null)
		{
			foreach (var cc in table.CheckConstraints)
			{
				yield return $"ALTER TABLE {qualifiedTable} ADD {RenderCheckConstraint(cc)};";
			}
		}

		if (table.ForeignKeyConstraints != null)
		{
			foreach (var fk in table.ForeignKeyConstraints)
			{
				yield return $"ALTER TABLE {qualifiedTable} ADD {RenderForeignKey(fk)};";
			}
		}
	}

	private static string RenderPrimaryKey(IPrimaryKeyConstraint pk)
	{
		var sb = new StringBuilder();
		sb.Append($"CONSTRAINT {NameUtils.GetName(pk.Name)} PRIMARY KEY (");
		// Expression columns are emitted as their raw expression text, and plain columns are
		// emitted quoted by name.
		sb.Append(string.Join(", ", pk.Columns.Select(c => c.IsExpression ? c.Expression : NameUtils.GetName(c.Name))));
		sb.Append(")");
		AppendDeferrable(sb, pk);

		return sb.ToString();
	}

	private static string RenderUniqueConstraint(IUniqueConstraint uc)
	{
		var sb = new StringBuilder();
		sb.Append($"CONSTRAINT {NameUtils.GetName(uc.Name)} UNIQUE (");
		sb.Append(string.Join(", ", uc.Columns.Select(c => c.IsExpression ? c.Expression : NameUtils.GetName(c.Name))));
		sb.Append(")");
		AppendDeferrable(sb, uc);

		return sb.ToString();
	}

	private static string RenderCheckConstraint(ICheckConstraint cc)
	{
		var sb = new StringBuilder();
		var expression = cc.Expression ?? string.Empty;
		sb.Append($"CONSTRAINT {NameUtils.GetName(cc.Name)} ");

		// Expression may or may not already start with "CHECK"
		if (expression.StartsWith("CHECK", StringComparison.OrdinalIgnoreCase))
		{
			sb.Append(expression);
		}
		else
		{
			sb.Append($"CHECK ({expression})");
		}

		// NOT VALID skips checking the rows already copied into the table.
		if (!cc.Validated)
		{
			sb.Append(" NOT VALID");
		}

		return sb.ToString();
	}

	private static string RenderForeignKey(IForeignKeyConstraint fk)
	{
		var sb = new StringBuilder();
		sb.Append($"CONSTRAINT {NameUtils.GetName(fk.Name)} FOREIGN KEY (");
		sb.Append(string.Join(", ", fk.Columns.Select(c => c.IsExpression ? c.Expression : NameUtils.GetName(c.Name))));
		sb.Append($") REFERENCES {NameUtils.GetName(fk.ReferencedTableSchema, fk.ReferencedTable)} (");
		sb.Append(string.Join(", ", fk.ReferencedColumns.Select(c => c.IsExpression ? c.Expression : NameUtils.GetName(c.Name))));
		sb.Append(")");

		if (fk.MatchType == DatabaseObjects.MatchType.Full)
			sb.Append(" MATCH FULL");
		else if (fk.MatchType == DatabaseObjects.MatchType.Partial)
			sb.Append(" MATCH PARTIAL");

		if (fk.OnDelete != ReferencedColumnChangeActionType.NoAction)
			sb.Append($" ON DELETE {GetActionKeyword(fk.OnDelete)}");

		if (fk.OnUpdate != ReferencedColumnChangeActionType.NoAction)
			sb.Append($" ON UPDATE {GetActionKeyword(fk.OnUpdate)}");

		AppendDeferrable(sb, fk);

		return sb.ToString();
	}

	private static void AppendDeferrable(StringBuilder sb, IConstraint constraint)
	{
		// When the constraint is not deferrable, nothing is appended and PostgreSQL's default
		// applies.
		if (!constraint.Deferrable)
			return;

		sb.Append(" DEFERRABLE");
		sb.Append(constraint.InitiallyDeferred ? " INITIALLY DEFERRED" : " INITIALLY IMMEDIATE");
	}

	/// <summary>
	/// NoAction never reaches this switch from RenderForeignKey, and any unlisted value renders as
	/// NO ACTION.
	/// </summary>
	private static string GetActionKeyword(ReferencedColumnChangeActionType action) => action switch
	{
		ReferencedColumnChangeActionType.Cascade => "CASCADE",
		ReferencedColumnChangeActionType.Restrict => "RESTRICT",
		ReferencedColumnChangeActionType.SetNull => "SET NULL",
		ReferencedColumnChangeActionType.SetDefault => "SET DEFAULT",
		_ => "NO ACTION"
	};

	/// <summary>
	/// Renders a column definition including name, type, length, generated expression, default, null, and identity.
	/// Identity columns are rendered as GENERATED ALWAYS/BY DEFAULT AS IDENTITY.
	/// </summary>
	private static string RenderColumnDef(IColumn col)
	{
		var sb = new StringBuilder();

		sb.Append(NameUtils.GetName(col.Name));
		sb.Append(' ');

		var dataTypeBuilder = new Scripting.Statements.Create.Table.Builders.TableDefinition.DataTypeBuilder();
		sb.Append(dataTypeBuilder.GetDataTypeName(col));

		// Length wins over precision, and array and time types never get a (precision,scale)
		// suffix.
		if (col.HasLength)
		{
			sb.Append($"({col.MaxLength})");
		}
		else if (col.HasPrecision && !col.IsArray && !DatabaseObjects.Postgres.DataType.IsTimeType(col.DataType))
		{
			sb.Append($"({col.Precision},{col.Scale})");
		}

		if (col.IsArray)
		{
			// Example: NumDimensions 2 on varchar(10) gives varchar(10)[][].
			for (var i = 0; i < col.NumDimensions; i++)
			{
				sb.Append("[]");
			}
		}

		// For generated columns, Default holds the generation expression. With an empty Default
		// the column falls through to the branches below.
		if (col.IsGenerated && !string.IsNullOrEmpty(col.Default))
		{
			sb.Append($" GENERATED ALWAYS AS ({col.Default}) STORED");
		}
		else if (col.IdentityCol == IdentityColType.GeneratedAlways)
		{
			// Identity columns get no NOT NULL here, because PostgreSQL makes identity columns NOT
			// NULL implicitly.
			sb.Append(" GENERATED ALWAYS AS IDENTITY");
		}
		else if (col.IdentityCol == IdentityColType.GeneratedByDefault)
		{
			sb.Append(" GENERATED BY DEFAULT AS IDENTITY");
		}
		else
		{
			// Serial columns never get NOT NULL or DEFAULT from this method.
			if (!col.AllowsNull && !col.IsSerial)
			{
				sb.Append(" NOT NULL");
			}

			if (!string.IsNullOrEmpty(col.Default) && !col.IsSerial)
			{
				sb.Append($" DEFAULT {col.Default}");
			}
		}

		return sb.ToString();
	}
}
