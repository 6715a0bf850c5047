/*
 * Produces the index name as a single identifier node passed through NameUtils, and returns that
 * node instead of the clause node.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class IndexNameClause : ClauseBuilder<IIndex>
{
    public IndexNameClause() : base(
        NonTerminalType.INDEX_NAME)
    {
    }

    protected override Node BuildClause(IIndex index)
    {
        return this.NodeFactory.CreateIdentifierNode(NameUtils.GetName(index.Name));
    }
}
