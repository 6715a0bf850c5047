/*
 * Builds the parse tree for CREATE SCHEMA name AUTHORIZATION owner, followed by privilege
 * statements and a COMMENT ON SCHEMA built from the same ISchema. A null scriptingOptions is
 * replaced with defaults before it reaches the privileges builder.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class CreateSchemaStatement : Statement<ISchema>
{
	public CreateSchemaStatement(ScriptingOptions scriptingOptions) : base(
		new KeywordBuilder<ISchema>(KeyWords.CREATE)
		, new KeywordBuilder<ISchema>(KeyWords.SCHEMA)
		, new NameableIdentifierBuilder<ISchema>()
		, new AuthorizationClause()
		, new StatementTerminatorBuilder<ISchema>()
		, new PrivilegesBuilder<ISchema>(KeyWords.SCHEMA, scriptingOptions ?? new())
		, new CommentOnObjectBuilder<ISchema>(_ => KeyWords.SCHEMA)
	)
	{
	}
}

public class AuthorizationClause : ClauseBuilder<ISchema>
{
	public AuthorizationClause() : base(NonTerminalType.SCHEMA_AUTHORIZATION)
	{
	}

	protected override Node BuildClause(ISchema schema) =>
		ClauseTypeNode.AddChildren(
			NodeFactory.CreateKeywordNode(KeyWords.AUTHORIZATION)
			, NodeFactory.CreateIdentifierNode(schema.Owner.GetName())
		);
}
