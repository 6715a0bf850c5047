/*
 * Emits an identifier node under an IDENTIFIER clause node; its text is the value from the
 * supplied function, passed through GetName.
 */
using System;
using Scripting.ParseTree;

namespace Scripting.Statements.Clauses;

public class IdentifierBuilder<T> : ClauseBuilder<T>
{
    private readonly Func<T, string> getIdentifier;

    public IdentifierBuilder(Func<T, string> getIdentifier) : base(NonTerminalType.IDENTIFIER)
    {
        this.getIdentifier = getIdentifier;
    }

    protected override Node BuildClause(T model) => NodeFactory.CreateIdentifierNode(getIdentifier(model).GetName());
}
