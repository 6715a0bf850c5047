/*
 * Builds the parent-table list of an ALTER TABLE that adds inheritance. Each parent in the
 * difference becomes its own ALTER_TABLE_INHERIT sub-clause, holding INHERIT and the parent's name
 * from NameUtils.GetName. The sub-clauses are appended to ClauseTypeNode with commas between them.
 */
using DatabaseObjects;
using Utils;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

internal class AddParentsBuilder : ClauseBuilder<AddParentsDifference>
{
    public AddParentsBuilder()
        : base(NonTerminalType.TABLE_PARENT_TABLES)
    {
    }

    protected override Node BuildClause(AddParentsDifference parentsToAdd)
    {
        for (var i = 0; i < parentsToAdd.ParentsToAdd.Count; ++i)
        {
            if (i > 0)
                ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
            var parent = parentsToAdd.ParentsToAdd[i];
            // Giving each parent its own sub-clause keeps the keyword and the name grouped, so
            // parents a and b give INHERIT a , INHERIT b.
            var alterClause = NodeFactory.CreateClause(NonTerminalType.ALTER_TABLE_INHERIT);
            alterClause.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.INHERIT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(parent)));
            ClauseTypeNode.AddChild(alterClause);
        }

        return ClauseTypeNode;
    }
}
