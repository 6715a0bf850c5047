/*
 * Defines the parse-tree route for scripting a table. CreateTableStatement hands an ordered list
 * of clause builders to its base, covering the CREATE TABLE statement and the follow-up ALTER,
 * GRANT, COMMENT and partition statements. Three builders are defined here, each filling its
 * inherited ClauseTypeNode with child clauses: table and column grants, column comments, and one
 * CREATE TABLE ... PARTITION OF statement per partition. Each builder that takes ScriptingOptions
 * reads its Ignore or ordering flags at build time, and returns the clause node even when nothing
 * was added.
 */
using System.Linq;
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders;
using Scripting.Statements.Create.Table.Builders.TableDefinition;


namespace Scripting.Statements.Create.Table
{

	// Postgres: https://www.postgresql.org/docs/devel/static/sql-createtable.html
	// CREATE TABLE table_name ( column_name data_type [PK] [ NOT NULL ] [ UK ]... , table_constraint ) [ TABLESPACE new_tablespace ]

	public class CreateTableStatement : Statement<ITable>
	{

		/// <summary>
		/// A null options argument is replaced by a new default ScriptingOptions at each place it
		/// is passed, so those builders receive separate instances. The builders listed after
		/// StatementTerminatorBuilder cover the ALTER, GRANT, COMMENT and partition statements.
		/// </summary>
		public CreateTableStatement(ScriptingOptions options = null)
			: base(
				new KeywordBuilder<ITable>(KeyWords.CREATE),
				new KeywordBuilder<ITable>(KeyWords.TABLE),
				new NameableIdentifierBuilder<ITable>(),
				new TableTypeBuilder(),
				new TableDefinitionBuilder(options ?? new ScriptingOptions()),
				new ParentTablesBuilder(),
				new StorageParameterBuilder(),
				new PartitionByBuilder(),
				new TablespaceBuilder(options ?? new ScriptingOptions()),
				new StatementTerminatorBuilder<ITable>(),
				new AlterTableClusteredOn(),
				new AlterOwner<ITable>(options ?? new ScriptingOptions(), KeyWords.TABLE, t => t.Owner),
				new GrantPrivilegesBuilder(options ?? new ScriptingOptions()),
				new CommentOnObjectBuilder<ITable>(c => KeyWords.TABLE, true),
				new ColumnCommentsBuilder(options ?? new ScriptingOptions()),
				new TablePartitionsBuilder(options ?? new ScriptingOptions())
				)
		{ }

	}

	public class TablePartitionsBuilder : ClauseBuilder<ITable>
	{
		public TablePartitionsBuilder(ScriptingOptions scriptingOptions) : base(NonTerminalType.TABLE_PARTITIONS)
		{
			ScriptingOptions = scriptingOptions;
		}

		private ScriptingOptions ScriptingOptions { get; }

		protected override ParseTree.Node BuildClause(ITable table)
		{
			// Nothing is added when partitions are ignored or when the list is null or empty.
			if (!(ScriptingOptions.IgnorePartitions) && table.Partitions != null && table.Partitions.Count > 0)
			{
				// Partitions are emitted sorted by Name, so the output does not depend on list
				// order.
				foreach (var partition in table.Partitions.OrderBy(p => p.Name))
				{
					var partitionNode = NodeFactory.CreateClause(NonTerminalType.TABLE_PARTITION).AddChildren(NodeFactory.CreateKeywordNode(KeyWords.CREATE, KeyWords.TABLE), NodeFactory.CreateIdentifierNode(NameUtils.GetName(partition.SchemaName, partition.Name)));

					// Each partition becomes CREATE TABLE schema.partition PARTITION OF table,
					// followed by its PartitionExpression as raw text and a semicolon.
					partitionNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.PARTITION, KeyWords.OF),
						NodeFactory.CreateIdentifierNode(NameUtils.GetName(table)),
						NodeFactory.CreateTerminal(partition.PartitionExpression),
						NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON, ""));

					ClauseTypeNode.AddChild(partitionNode);
				}
			}

			return ClauseTypeNode;
		}
	}

	public class GrantPrivilegesBuilder : ClauseBuilder<ITable>
	{
		public GrantPrivilegesBuilder(ScriptingOptions scriptingOptions) : base(NonTerminalType.TABLE_PRIVILEGES)
		{
			ScriptingOptions = scriptingOptions;
		}

		private ScriptingOptions ScriptingOptions { get; }

		protected override ParseTree.Node BuildClause(ITable table)
		{
			// Each table-level ACL produces one GRANT statement, with its privilege names
			// separated by commas.
			if (!(ScriptingOptions.IgnorePrivileges) && table.Privileges != null && table.Privileges.Count > 0)
			{
				foreach (var acl in table.Privileges)
				{
					var privNode = NodeFactory.CreateClause(NonTerminalType.TABLE_PRIVILEGE).AddChildren(NodeFactory.CreateKeywordNode(KeyWords.GRANT));

					for (int i = 0; i < acl.Privileges.Count; i++)
					{
						if (i > 0) { privNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA, "")); }
						privNode.AddChild(NodeFactory.CreateIdentifierNode(acl.Privileges[i].Name));
					}

					privNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ON, KeyWords.TABLE),
							NodeFactory.CreateIdentifierNode(NameUtils.GetName(table)),
							NodeFactory.CreateKeywordNode(KeyWords.TO),
							NodeFactory.CreateIdentifierNode(NameUtils.GetName(acl.Grantee)),
							NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON, ""));

					ClauseTypeNode.AddChild(privNode);

				}
			}


			// Column grants are checked per column: every entry of Columns is visited without an
			// IsScriptable filter, and IgnorePrivileges is tested inside the loop.
			foreach (var col in table.Columns)
			{
				if (!ScriptingOptions.IgnorePrivileges && col.Privileges != null && col.Privileges.Count > 0)
				{
					foreach (var acl in col.Privileges)
					{
						var privNode = NodeFactory.CreateClause(NonTerminalType.TABLE_PRIVILEGE).AddChildren(NodeFactory.CreateKeywordNode(KeyWords.GRANT));

						for (int i = 0; i < acl.Privileges.Count; i++)
						{
							if (i > 0) { privNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA, "")); }
							// Each privilege name is followed by the column in parentheses, so
							// SELECT and INSERT on column c give SELECT ( c ) , INSERT ( c ).
							privNode.AddChildren(NodeFactory.CreateIdentifierNode(acl.Privileges[i].Name),
								NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
								NodeFactory.CreateIdentifierNode(NameUtils.GetName(col)),
								NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));
						}

						privNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ON, KeyWords.TABLE),
							NodeFactory.CreateIdentifierNode(NameUtils.GetName(table)),
							NodeFactory.CreateKeywordNode(KeyWords.TO),
							NodeFactory.CreateIdentifierNode(NameUtils.GetName(acl.Grantee)),
							NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON, ""));

						ClauseTypeNode.AddChild(privNode);

					}
				}
			}

			return ClauseTypeNode;
		}
	}

	public class ColumnCommentsBuilder : ClauseBuilder<ITable>
	{
		public ColumnCommentsBuilder(ScriptingOptions scriptingOptions) : base(NonTerminalType.COLUMN_COMMENTS)
		{
			ScriptingOptions = scriptingOptions;
		}

		private ScriptingOptions ScriptingOptions { get; }

		protected override ParseTree.Node BuildClause(ITable table)
		{
			// Only columns with a non-blank comment produce COMMENT ON COLUMN statements.
			var cols = table.Columns.Where(c => !string.IsNullOrWhiteSpace(c.Comment));

			// Without OrderColumnsByName, the comments follow the stored order of Columns.
			if (ScriptingOptions.OrderColumnsByName)
			{
				cols = cols.OrderBy(c => c.Name).ToList();
			}

			foreach(var col in cols)
			{
				// The target is schema.table.column, built from three separate GetName calls, and
				// single quotes in the comment are doubled before it becomes a string constant.
				ClauseTypeNode.AddChild(NodeFactory.CreateClause(NonTerminalType.COLUMN_COMMENT).AddChildren(NodeFactory.CreateKeywordNode(KeyWords.COMMENT, KeyWords.ON, KeyWords.COLUMN),
				NodeFactory.CreateIdentifierNode($"{NameUtils.GetName(table.SchemaName)}.{NameUtils.GetName(table.Name)}.{NameUtils.GetName(col.Name)}"),
				NodeFactory.CreateKeywordNode(KeyWords.IS),
				NodeFactory.CreateStringConstantNode(col.Comment.Replace("'", "''")),
				NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON, "")));
			}

			return ClauseTypeNode;
		}
	}

}
