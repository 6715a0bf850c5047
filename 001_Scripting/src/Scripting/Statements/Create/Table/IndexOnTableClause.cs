/*
 * Builds the ON clause of CREATE INDEX by passing the schema and table names through NameUtils
 * separately and joining them with a dot into one identifier node.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class IndexOnTableClause : ClauseBuilder<IIndex>
{
    public IndexOnTableClause() : base(
        NonTerminalType.INDEX_ON_TABLE)
    {
    }

    protected override Node BuildClause(IIndex index)
    {
        return this.ClauseTypeNode.AddChildren(this.NodeFactory.CreateKeywordNode(KeyWords.ON),
            this.NodeFactory.CreateIdentifierNode(NameUtils.GetName(index.SchemaName) + "." +
                                                  NameUtils.GetName(index.TableName)));
    }
}
