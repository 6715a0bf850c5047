/*
 * Builds the parenthesised key-column list of CREATE INDEX as parse-tree nodes; it is the node
 * counterpart of IndexCol in CreateIndexSqlWriter. Columns are comma-separated. An expression is
 * wrapped in its own parentheses, while a plain column is written as its name plus any operator
 * class. AddSortOptions then appends the DESC and NULLS keywords.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class IndexColumnsClause : ClauseBuilder<IIndex>
{
    public IndexColumnsClause() : base(
        NonTerminalType.INDEX_COLUMNS)
    {
    }

    protected override Node BuildClause(IIndex index)
    {
        var clauseNode = this.ClauseTypeNode;
        
        clauseNode.AddChild(this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS, ""));

        for (var columnIndex = 0; columnIndex < index.Columns.Count; columnIndex++)
        {
            if (columnIndex > 0)
            {
                clauseNode.AddChild(this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA, ""));
            }

            IColumnName indexColumn = index.Columns[columnIndex];

            if (indexColumn.IsExpression)
            {
                // Expression columns need the extra parentheses; the expression text is added as
                // an identifier node without going through NameUtils.
                clauseNode.AddChildren(this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS, ""),
                    this.NodeFactory.CreateIdentifierNode(indexColumn.Expression),
                    this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS, ""));
            }
            else
            {
                clauseNode.AddChild(this.NodeFactory.CreateIdentifierNode(NameUtils.GetName(indexColumn.Name)));

                if (!string.IsNullOrWhiteSpace(indexColumn.OperatorClassName))
                {
                    clauseNode.AddChild(this.NodeFactory.CreateIdentifierNode(NameUtils.GetName(indexColumn.OperatorClassName)));
                }
            }

            this.AddSortOptions(clauseNode, indexColumn);
        }

        return clauseNode.AddChild(this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS, ""));
    }

    private void AddSortOptions(Node clauseNode, IColumnName indexColumn)
    {
        if (indexColumn.IsDescending)
        {
            clauseNode.AddChild(this.NodeFactory.CreateKeywordNode(KeyWords.DESC));
        }

        // NULLS is written only when it departs from PostgreSQL's default of NULLS LAST for
        // ascending and NULLS FIRST for descending; ascending with NullsFirst true adds NULLS
        // FIRST.
        if (indexColumn.NullsFirst != indexColumn.IsDescending)
        {
            clauseNode.AddChildren(this.NodeFactory.CreateKeywordNode(KeyWords.NULLS),
                indexColumn.NullsFirst ? this.NodeFactory.CreateKeywordNode(KeyWords.FIRST) : this.NodeFactory.CreateKeywordNode(KeyWords.LAST));
        }
    }
}
