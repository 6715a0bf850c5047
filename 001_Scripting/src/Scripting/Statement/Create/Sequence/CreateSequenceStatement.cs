/*
 * Builds the parse tree for CREATE SEQUENCE from an ISequence. Each option clause returns its bare
 * clause node when the value equals the default it checks; otherwise it adds the keyword with the
 * value, so only non-default options appear. After the terminator come an owner statement built
 * from s.Owner and then the privilege statements. A null scriptingOptions is replaced with
 * defaults, separately for the owner builder and the privileges builder.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class CreateSequenceStatement : Statement<ISequence>
{
	public CreateSequenceStatement(ScriptingOptions scriptingOptions) : base(
		new KeywordBuilder<ISequence>(KeyWords.CREATE)
		, new KeywordBuilder<ISequence>(KeyWords.SEQUENCE)
		, new NameableIdentifierBuilder<ISequence>()
		, new SequenceDatatypeClause()
		, new SequenceIncrementClause()
		, new SequenceMinClause()
		, new SequenceMaxClause()
		, new SequenceStartClause()
		, new SequenceCacheClause()
		, new SequenceCycleClause()
		, new StatementTerminatorBuilder<ISequence>()
		, new AlterOwner<ISequence>(scriptingOptions ?? new(), KeyWords.SEQUENCE, s => s.Owner)
		, new PrivilegesBuilder<ISequence>(KeyWords.SEQUENCE, scriptingOptions ?? new())
	)
	{
	}
}

public class SequenceCycleClause : ClauseBuilder<ISequence>
{
	public SequenceCycleClause() : base(NonTerminalType.SEQUENCE_CYCLE)
	{
	}

	protected override Node BuildClause(ISequence sequence) =>
		// A cycle is false by default
		sequence.Cycle == false ? ClauseTypeNode
		: ClauseTypeNode.AddChildren(
			NodeFactory.CreateKeywordNode(KeyWords.CYCLE)
		);
}

public class SequenceCacheClause : ClauseBuilder<ISequence>
{
	public SequenceCacheClause() : base(NonTerminalType.SEQUENCE_CACHE)
	{
	}

	protected override Node BuildClause(ISequence sequence) =>
		// A cash of 1 is default
		sequence.Cache == 1 ? ClauseTypeNode
		: ClauseTypeNode.AddChildren(
			NodeFactory.CreateKeywordNode(KeyWords.CACHE)
			, NodeFactory.CreateNumberConstantNode(sequence.Cache)
		);
}

public class SequenceStartClause : ClauseBuilder<ISequence>
{
	public SequenceStartClause() : base(NonTerminalType.SEQUENCE_START)
	{
	}

	/// <summary>
	/// START is omitted when the sequence starts at its boundary: MaxValue when counting down,
	/// MinValue when counting up. For example, increment 1, min 1 and start 1 give no START, while
	/// start 5 gives START 5. An increment of 0 matches neither case, so START is always written
	/// for it.
	/// </summary>
	protected override Node BuildClause(ISequence sequence) =>
		// Start max value when stepping down, negative numbers
		sequence.Increment < 0 && sequence.Start == sequence.MaxValue ? ClauseTypeNode :
		// Start min value when stepping up, positive numbers
		(sequence.Increment > 0 && sequence.Start == sequence.MinValue) ? ClauseTypeNode
		: ClauseTypeNode.AddChildren(
			NodeFactory.CreateKeywordNode(KeyWords.START)
			, NodeFactory.CreateNumberConstantNode(sequence.Start)
		);
}

public class SequenceMaxClause : ClauseBuilder<ISequence>
{
	public SequenceMaxClause() : base(NonTerminalType.SEQUENCE_MAX)
	{
	}

	/// <summary>
	/// Only a descending sequence with MaxValue -1 leaves MAXVALUE out. Any increment of 0 or more
	/// writes MAXVALUE, even at its default.
	/// </summary>
	protected override Node BuildClause(ISequence sequence) =>
		sequence.Increment < 0 && sequence.MaxValue == -1L ?
		//  default when stepping down (-1)
		ClauseTypeNode : ClauseTypeNode.AddChildren(
			NodeFactory.CreateKeywordNode(KeyWords.MAXVALUE)
			, NodeFactory.CreateNumberConstantNode(sequence.MaxValue)
		);
}

public class SequenceMinClause : ClauseBuilder<ISequence>
{
	public SequenceMinClause() : base(NonTerminalType.SEQUENCE_MIN)
	{
	}

	/// <summary>
	/// For an increment of 0 or less, MINVALUE is always written; increment 2 with min 1 leaves it
	/// out.
	/// </summary>
	protected override Node BuildClause(ISequence sequence) =>
		// Default setting when stepping up, assuming positive number
		sequence.Increment > 0 && sequence.MinValue == 1 ? ClauseTypeNode
		: ClauseTypeNode.AddChildren(
			NodeFactory.CreateKeywordNode(KeyWords.MINVALUE)
			, NodeFactory.CreateNumberConstantNode(sequence.MinValue)
		);
}

public class SequenceIncrementClause : ClauseBuilder<ISequence>
{
	public SequenceIncrementClause() : base(NonTerminalType.SEQUENCE_INCREMENT)
	{
	}

	/// <summary>
	/// Increment 1 is left out; any other value, including 0 or a negative, becomes INCREMENT n.
	/// </summary>
	protected override Node BuildClause(ISequence sequence) =>
		sequence.Increment == 1 ? ClauseTypeNode : ClauseTypeNode.AddChildren(
			NodeFactory.CreateKeywordNode(KeyWords.INCREMENT)
			, NodeFactory.CreateNumberConstantNode(sequence.Increment)
		);
}

public class SequenceDatatypeClause : ClauseBuilder<ISequence>
{
	public SequenceDatatypeClause() : base(NonTerminalType.SEQUENCE_DATATYPE)
	{
	}

	protected override Node BuildClause(ISequence sequence)
	{
		// A null data type and bigint both produce no AS clause. Any other common name, for
		// example integer, becomes AS integer.
		if (sequence.DataType == null) return ClauseTypeNode;

		var dt = sequence.DataType.GetDatatypeCommonName();
		return dt == "bigint" ? ClauseTypeNode : ClauseTypeNode.AddChildren(
			NodeFactory.CreateKeywordNode(KeyWords.AS)
			, NodeFactory.CreateIdentifierNode(dt)
		);
	}
}
