/*
 * Builds the parse tree for CREATE SERVER from an IForeignServer: the name, optional TYPE and
 * VERSION, then FOREIGN DATA WRAPPER with the wrapper name, optional OPTIONS, the terminator and
 * finally privilege statements. Each optional clause returns a fresh empty node when its source
 * string is null, empty or whitespace. Otherwise it fills its typed clause node with a keyword and
 * a value.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class CreateServerStatement : Statement<IForeignServer>
{
	/// <summary>
	/// A null scriptingOptions is replaced with default ScriptingOptions before it reaches the
	/// privileges builder.
	/// </summary>
	public CreateServerStatement(ScriptingOptions scriptingOptions) : base(
		new KeywordBuilder<IForeignServer>(KeyWords.CREATE)
		, new KeywordBuilder<IForeignServer>(KeyWords.SERVER)
		, new NameableIdentifierBuilder<IForeignServer>()
		, new ServerTypeClause()
		, new ServerVersionClause()
		, new KeywordBuilder<IForeignServer>(KeyWords.FOREIGN_DATA_WRAPPER)
		, new IdentifierBuilder<IForeignServer>(f => f.ForeignDataWrapper)
		, new ServerOptionsClause()
		, new StatementTerminatorBuilder<IForeignServer>()
		, new PrivilegesBuilder<IForeignServer>(KeyWords.FOREIGN_SERVER, scriptingOptions ?? new())
	){}
}

public class ServerTypeClause : ClauseBuilder<IForeignServer>
{
	public ServerTypeClause() : base(NonTerminalType.FOREIGN_SERVER_TYPE)
	{
	}

	protected override Node BuildClause(IForeignServer server)
	{
		// TYPE and VERSION values become string constant nodes, while the OPTIONS clause below
		// uses an identifier node.
		return string.IsNullOrWhiteSpace(server.ServerType) ? NodeFactory.CreateEmptyNode()
			: this.ClauseTypeNode.AddChildren(
				NodeFactory.CreateKeywordNode(KeyWords.TYPE),
				NodeFactory.CreateStringConstantNode(server.ServerType)
			);
	}
}

public class ServerVersionClause : ClauseBuilder<IForeignServer>
{
	public ServerVersionClause() : base(NonTerminalType.FOREIGN_SERVER_VERSION)
	{
	}
	
	protected override Node BuildClause(IForeignServer server)
	{
		return string.IsNullOrWhiteSpace(server.ServerVersion) ? NodeFactory.CreateEmptyNode()
			: this.ClauseTypeNode.AddChildren
		(
			NodeFactory.CreateKeywordNode(KeyWords.VERSION),
			NodeFactory.CreateStringConstantNode(server.ServerVersion)
		);
	}
}

public class ServerOptionsClause : ClauseBuilder<IForeignServer>
{
	public ServerOptionsClause() : base(NonTerminalType.FOREIGN_SERVER_OPTIONS)
	{
	}
	
	protected override Node BuildClause(IForeignServer server)
	{
		// The whole ServerOptions string becomes a single identifier node between the parentheses,
		// so it is not split or parsed into separate options here.
		return string.IsNullOrWhiteSpace(server.ServerOptions) ? NodeFactory.CreateEmptyNode() :
			
			ClauseTypeNode.AddChildren
			(
				NodeFactory.CreateKeywordNode(KeyWords.OPTIONS),
				NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
				NodeFactory.CreateIdentifierNode(server.ServerOptions),
				NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS)
			);
	}
}
