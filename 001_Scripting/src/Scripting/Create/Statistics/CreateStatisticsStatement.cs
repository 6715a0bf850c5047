/*
 * Builds the parse tree for a CREATE STATISTICS statement from an IStatistics object. The
 * parameterless constructor sets the builders in the order CREATE STATISTICS name (kind) ON
 * columns FROM table, then the terminator. The params constructor lets a caller supply its own
 * builder list instead. Each clause builder fills the clause node typed by the NonTerminalType
 * passed to its base constructor.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class CreateStatisticsStatement : Statement<IStatistics>
{
	public CreateStatisticsStatement(params ClauseBuilder<IStatistics>[] clauseBuilders) : base(clauseBuilders)
	{
	}

	public CreateStatisticsStatement() : this(
		new KeywordBuilder<IStatistics>(KeyWords.CREATE)
		, new KeywordBuilder<IStatistics>(KeyWords.STATISTICS)
		, new NameableIdentifierBuilder<IStatistics>()
		, new StatisticsKindClause()
		, new StatisticsColumnsClause()
		, new StatisticsTableClause()
		, new StatementTerminatorBuilder<IStatistics>()
	)
	{
	}
}

public class StatisticsTableClause : ClauseBuilder<IStatistics>
{
	public StatisticsTableClause() : base(NonTerminalType.STATISTICS_TABLE)
	{
	}

	protected override Node BuildClause(IStatistics statistics) =>
		ClauseTypeNode.AddChildren(
			NodeFactory.CreateKeywordNode(KeyWords.FROM)
			, new NameableIdentifierBuilder<ITableName>().Build(statistics.Table)
		);
}

public class StatisticsColumnsClause : ClauseBuilder<IStatistics>
{
	public StatisticsColumnsClause() : base(NonTerminalType.STATISTICS_COLUMNS)
	{
	}

	protected override Node BuildClause(IStatistics statistics)
	{
		ClauseTypeNode.AddChildren(
			NodeFactory.CreateKeywordNode(KeyWords.ON)
		);
		// A comma goes before every column except the first. With no columns, the clause holds
		// only ON.
		for (var i = 0; i < statistics.Columns.Count; i++)
		{
			if (i > 0)
				ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
			ClauseTypeNode.AddChild(NodeFactory.CreateIdentifierNode(statistics.Columns[i].Name.GetName()));
		}

		return ClauseTypeNode;
	}
}

public class StatisticsKindClause : ClauseBuilder<IStatistics>
{
	public StatisticsKindClause() : base(NonTerminalType.STATISTICS_KIND)
	{
	}

	/// <summary>
	/// ALL leaves the clause node bare. DEPENDENCIES yields (dependencies), and every other kind
	/// yields (ndistinct).
	/// </summary>
	protected override Node BuildClause(IStatistics statistics) =>
		statistics.StatisticsKindValue == StatisticsKind.ALL ? ClauseTypeNode
		: ClauseTypeNode.AddChildren(
			NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS)
			, NodeFactory.CreateIdentifierNode(statistics.StatisticsKindValue == StatisticsKind.DEPENDENCIES
				? "dependencies" : "ndistinct"
			)
			, NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS)
		);
}
