/*
 * Produces the RENAME CONSTRAINT clause for a primary key. The old and new names from the
 * difference are resolved through NameUtils.GetName and placed around the TO keyword in
 * ClauseTypeNode.
 */
using DatabaseObjects;
using Utils;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Alter.Table;

internal class RenamePrimaryKeyConstraintsBuilder : ClauseBuilder<RenamePrimaryKeyConstraintsDifference>
{
    public RenamePrimaryKeyConstraintsBuilder()
        : base(NonTerminalType.TABLE_CONSTRAINTS)
    {
    }

    protected override Node BuildClause(RenamePrimaryKeyConstraintsDifference constraint)
    {
        //ALTER TABLE table_1 RENAME CONSTRAINT constraint_1 TO constraint_2
        ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.RENAME),
        NodeFactory.CreateKeywordNode(KeyWords.CONSTRAINT),
        NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.OldConstraintName)),
        NodeFactory.CreateKeywordNode(KeyWords.TO),
        NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.NewConstraintName)));
        // Each difference renames a single constraint, so there is no loop or comma handling here.
        return ClauseTypeNode;
    }
}
