/*
 * Supplies the part of CREATE TABLE ... PARTITION OF that follows OF: first the parent table's
 * name from NameUtils.GetName, then PartitionExpression.
 */
using DatabaseObjects;
using Utils;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

internal class PartitionValuesBuilder : ClauseBuilder<IPartition>
{
    public PartitionValuesBuilder() : base(NonTerminalType.TABLE_PARTITION)
    {
    }

    protected override Node BuildClause(IPartition partition)
    {
        // The expression is passed to CreateTerminal unchanged rather than treated as a name.
        ClauseTypeNode.AddChildren(
            NodeFactory.CreateIdentifierNode(NameUtils.GetName(partition.ParentTable)),
            NodeFactory.CreateTerminal(partition.PartitionExpression));
        return ClauseTypeNode;
    }
}
