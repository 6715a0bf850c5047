/*
 * Assembles CREATE TABLESPACE name LOCATION 'directory' and its terminator, followed by privilege
 * and comment statements for the tablespace.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{

	// Postgres: https://www.postgresql.org/docs/9.3/sql-createtablespace.html
	// CREATE TABLESPACE name [ OWNER user_name ] LOCATION 'directory' [ WITH ( tablespace_option = value [, ... ] ) ]

	public class CreateTablespaceStatement : Statement<ITableSpace>
	{

		/// <summary>
		/// A null ScriptingOptions is replaced by defaults before it reaches the privileges
		/// builder, and the location is emitted as a string constant taken from Location.
		/// </summary>
		public CreateTablespaceStatement(ScriptingOptions scriptingOptions)
			: base(
				new KeywordBuilder<ITableSpace>(KeyWords.CREATE),
				new KeywordBuilder<ITableSpace>(KeyWords.TABLESPACE),
				new NameableIdentifierBuilder<ITableSpace>(),
				new KeywordBuilder<ITableSpace>(KeyWords.LOCATION),
				new StringConstantNodeBuilder<ITableSpace>(t => t.Location),
				new StatementTerminatorBuilder<ITableSpace>(),
				new PrivilegesBuilder<ITableSpace>(KeyWords.TABLESPACE, scriptingOptions ?? new ScriptingOptions()),
				new CommentOnObjectBuilder<ITableSpace>(c => KeyWords.TABLESPACE, true)
				)
		{ }

	}

}
