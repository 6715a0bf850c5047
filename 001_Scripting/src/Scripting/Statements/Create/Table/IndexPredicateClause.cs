/*
 * Adds WHERE predicate for partial indexes; a null or blank predicate leaves the clause node
 * empty. The predicate text goes in as a raw terminal, not through NameUtils.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class IndexPredicateClause : ClauseBuilder<IIndex>
{
    public IndexPredicateClause() : base(
        NonTerminalType.INDEX_PREDICATE)
    {
    }

    protected override Node BuildClause(IIndex index)
    {
        if (string.IsNullOrWhiteSpace(index.Predicate))
        {
            return this.ClauseTypeNode;
        }

        return this.ClauseTypeNode.AddChildren(this.NodeFactory.CreateKeywordNode(KeyWords.WHERE),
            this.NodeFactory.CreateTerminal(index.Predicate));
    }
}
