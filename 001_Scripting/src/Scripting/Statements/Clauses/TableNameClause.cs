/*
 * Emits a table's name, taken from GetName on the table model, as an identifier node under a
 * TABLE_NAME clause node.
 */
using DatabaseObjects;
using Scripting.ParseTree;

namespace Scripting.Statements.Clauses;

public class TableNameClause : ClauseBuilder<ITable>
{
    public TableNameClause() : base(NonTerminalType.TABLE_NAME)
    {
    }

    protected override Node BuildClause(ITable table)
    {
        return NodeFactory.CreateIdentifierNode(table.GetName());
    }
}
