/*
 * Adds USING access_method to CREATE INDEX only when the method is not btree, PostgreSQL's
 * default; for btree, the clause node is returned with no children. The comparison is exact and
 * case-sensitive.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class IndexMethodClause : ClauseBuilder<IIndex>
{
    public IndexMethodClause() : base(
        NonTerminalType.INDEX_METHOD)
    {
    }

    protected override Node BuildClause(IIndex index)
    {
        if (index.AccessMethod == "btree")
        {
            return this.ClauseTypeNode;
        }

        return this.ClauseTypeNode.AddChildren(this.NodeFactory.CreateKeywordNode(KeyWords.USING),
            this.NodeFactory.CreateIdentifierNode(index.AccessMethod));
    }
}
