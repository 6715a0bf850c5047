/*
 * Builds the parse tree for adding columns to an existing table. AlterTableAddColumnStatement
 * supplies keyword, table-name, column-list and terminator builders, then
 * AddColumnCommentsBuilder. Each COMMENT ON COLUMN statement carries its own semicolon, so the
 * comments follow the ALTER TABLE terminator. Both clause builders walk ColumnsToAdd in the same
 * order and append to the ClauseTypeNode provided by their base class.
 */
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;
using DatabaseObjects;
using Utils;

namespace Scripting.Statements.Alter.Table;

public class AlterTableAddColumnStatement : Statement<IAddColumnDifference>
{
    public AlterTableAddColumnStatement()
        : base
        (
            new KeywordBuilder<IAddColumnDifference>(KeyWords.ALTER),
            new KeywordBuilder<IAddColumnDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IAddColumnDifference>(),
            new AddColumnsBuilder(new ColumnBuilder()),
            new StatementTerminatorBuilder<IAddColumnDifference>(),
            new AddColumnCommentsBuilder()
        )
    { }
}

internal class AddColumnsBuilder : ClauseBuilder<IAddColumnDifference>
{
    public AddColumnsBuilder(ClauseBuilder<IColumn> columnBuilder) : base(NonTerminalType.ADD_COLUMNS)
    {
        ColumnBuilder = columnBuilder;
    }

    private ClauseBuilder<IColumn> ColumnBuilder { get; }
    protected override Node BuildClause(IAddColumnDifference addColumnDifference)
    {
        for (int i = 0; i < addColumnDifference.ColumnsToAdd.Count; i++)
        {
            // A comma goes before every column except the first, so three columns give ADD COLUMN
            // a, ADD COLUMN b, ADD COLUMN c. With no columns the node stays empty.
            if (i > 0) ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

            ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.ADD, KeyWords.COLUMN));
            // Each column definition is delegated to the injected column builder.
            ClauseTypeNode.AddChild(ColumnBuilder.Build(addColumnDifference.ColumnsToAdd[i]));
        }
        return ClauseTypeNode;
    }
}

internal class AddColumnCommentsBuilder : ClauseBuilder<IAddColumnDifference>
{
    public AddColumnCommentsBuilder() : base(NonTerminalType.COLUMN_COMMENTS) { }

    protected override Node BuildClause(IAddColumnDifference addColumnDifference)
    {
        for (int i = 0; i < addColumnDifference.ColumnsToAdd.Count; i++)
        {
            // Columns with a null, empty or whitespace comment produce no COMMENT statement.
            if (!string.IsNullOrWhiteSpace(addColumnDifference.ColumnsToAdd[i].Comment))
            {
                string comment = addColumnDifference.ColumnsToAdd[i].Comment;
                var c = addColumnDifference.ColumnsToAdd[i];

                // Single quotes are doubled for the SQL string literal, so it's becomes it''s.
                var commentNode = NodeFactory.CreateStringConstantNode(comment.Replace("'", "''"));

                ClauseTypeNode.AddChildren(
                        NodeFactory.CreateKeywordNode(KeyWords.COMMENT, KeyWords.ON, KeyWords.COLUMN),
                        NodeFactory.CreateIdentifierNode(NameUtils.GetName(addColumnDifference.SchemaName) + "." + NameUtils.GetName(addColumnDifference.Name) + "." + NameUtils.GetName(c.Name)),
                        NodeFactory.CreateKeywordNode(KeyWords.IS),
                        commentNode,
                        NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON));
            }
        }

        return ClauseTypeNode;
    }
}
