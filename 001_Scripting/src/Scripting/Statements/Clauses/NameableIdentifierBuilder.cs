/*
 * Emits the model's own name, taken from GetName, as an identifier node under an IDENTIFIER clause
 * node.
 */
using DatabaseObjects;
using Scripting.ParseTree;

namespace Scripting.Statements.Clauses;

public class NameableIdentifierBuilder<T> : ClauseBuilder<T> where T : INameable
{
    protected override Node BuildClause(T model) =>
        NodeFactory.CreateIdentifierNode(model.GetName());

    public NameableIdentifierBuilder() : base(NonTerminalType.IDENTIFIER)
    {
    }
}
