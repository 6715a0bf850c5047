/*
 * Writes the column list of an ALTER TABLE that changes column defaults. Each column gets an
 * ALTER_COLUMN_DEFAULT sub-clause with ALTER COLUMN name, followed by either DROP DEFAULT or SET
 * DEFAULT and the new expression. Sub-clauses are separated by commas inside ClauseTypeNode.
 */
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

internal class AlterColumnsDefaultBuilder : ClauseBuilder<IColumnsDefaultDifference>
{
    public AlterColumnsDefaultBuilder()
        : base(NonTerminalType.TABLE_COLUMNS)
    {
    }

    protected override Node BuildClause(IColumnsDefaultDifference alterColumnsDefault)
    {
        for (var i = 0; i < alterColumnsDefault.ColumnsToAlterDefault.Count; ++i)
        {
            if (i > 0)
                ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

            var column = alterColumnsDefault.ColumnsToAlterDefault[i];
            var alterClause = NodeFactory.CreateClause(NonTerminalType.ALTER_COLUMN_DEFAULT);
            alterClause.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.COLUMN),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(column.Name))
            );
            // A default that is null, empty or only whitespace produces DROP DEFAULT, never SET
            // DEFAULT with an empty expression.
            if (string.IsNullOrWhiteSpace(column.Default))
            {
                alterClause.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.DROP, KeyWords.DEFAULT));
            }
            else
            {
                // The default text goes to CreateTerminal as given, not through the identifier
                // path. An expression such as now() is therefore not handled as a name.
                alterClause.AddChildren(
                    NodeFactory.CreateKeywordNode(KeyWords.SET, KeyWords.DEFAULT),
                    NodeFactory.CreateTerminal(column.Default));
            }

            ClauseTypeNode.AddChild(alterClause);
        }

        return ClauseTypeNode;
    }
}
