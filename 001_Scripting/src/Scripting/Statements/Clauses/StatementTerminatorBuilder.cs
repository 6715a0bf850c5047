/*
 * Emits the semicolon that ends a statement as a special character node under a
 * STATEMENT_TERMINATOR clause node.
 */
using Scripting.ParseTree;

namespace Scripting.Statements.Clauses;

public class StatementTerminatorBuilder<T> : ClauseBuilder<T>
{
    public StatementTerminatorBuilder() : base(NonTerminalType.STATEMENT_TERMINATOR)
    {
    }

    protected override Node BuildClause(T statement)
    {
        return NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON, "");
    }
}
