/*
 * Builds the column list of an ALTER TABLE that changes nullability. Each column gets an
 * ALTER_COLUMN_NULL sub-clause, and sub-clauses are separated by commas in ClauseTypeNode.
 */
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

internal class AlterColumnsNullableBuilder : ClauseBuilder<IColumnsNullableDifference>
{
    public AlterColumnsNullableBuilder()
        : base(NonTerminalType.TABLE_COLUMNS)
    {
    }

    protected override Node BuildClause(IColumnsNullableDifference columnsToAlter)
    {
        for (var i = 0; i < columnsToAlter.ColumnsToAlter.Count; ++i)
        {
            if (i > 0)
                ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
            var column = columnsToAlter.ColumnsToAlter[i];
            var alterClause = NodeFactory.CreateClause(NonTerminalType.ALTER_COLUMN_NULL);
            alterClause.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.COLUMN),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(column.Name)));
            // Nullable chooses the verb. A column that should accept nulls gets DROP, and one that
            // should reject them gets SET.
            if (column.Nullable)
            {
                alterClause.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.DROP));
            }
            else
            {
                alterClause.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.SET));
            }

            // Both branches share the trailing NOT NULL. This gives ALTER COLUMN c DROP NOT NULL
            // when Nullable is true and ALTER COLUMN c SET NOT NULL when it is false.
            alterClause.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.NOT, KeyWords.NULL));
            ClauseTypeNode.AddChild(alterClause);
        }

        return ClauseTypeNode;
    }
}
