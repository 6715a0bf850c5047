/*
 * Emits a string constant node holding the text from the supplied function, placed under a clause
 * node of type IDENTIFIER.
 */
using System;
using Scripting.ParseTree;

namespace Scripting.Statements.Clauses;

public class StringConstantNodeBuilder<T> : ClauseBuilder<T>
{
    private readonly Func<T, string> getString;

    public StringConstantNodeBuilder(Func<T, string> getString) : base(NonTerminalType.IDENTIFIER)
    {
        this.getString = getString;
    }

    protected override Node BuildClause(T model) => NodeFactory.CreateStringConstantNode(getString(model));
}
