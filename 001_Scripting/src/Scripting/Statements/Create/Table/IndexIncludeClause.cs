/*
 * Builds the optional INCLUDE ( ... ) clause of CREATE INDEX as parse-tree nodes. When the
 * included-column list is null or empty, it returns the bare clause node. Otherwise it writes
 * comma-separated entries, either parenthesised expressions or plain names, without operator
 * classes or sort options.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class IndexIncludeClause : ClauseBuilder<IIndex>
{
    public IndexIncludeClause() : base(
        NonTerminalType.INDEX_INCLUDE)
    {
    }

    protected override Node BuildClause(IIndex index)
    {
        // Returning early avoids emitting INCLUDE ( ) for an index that has no included columns.
        if (index.IncludedColumns == null || index.IncludedColumns != null && index.IncludedColumns.Count == 0)
        {
            return this.ClauseTypeNode;
        }

        var clauseNode = this.ClauseTypeNode;
        
        clauseNode.AddChildren(this.NodeFactory.CreateKeywordNode(KeyWords.INCLUDE), this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS, ""));
        
        for (var i = 0; i < index.IncludedColumns.Count; i++)
        {
            if (i > 0)
            {
                // A comma precedes every column after the first, so two columns give INCLUDE ( a ,
                // b ).
                clauseNode.AddChild(this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA, ""));
            }

            IColumnName? indexColumn = index.IncludedColumns[i];
            
            if (indexColumn.IsExpression)
            {
                clauseNode.AddChildren(this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS, ""),
                    this.NodeFactory.CreateIdentifierNode(indexColumn.Expression),
                    this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS, ""));
            }
            else
            {
                clauseNode.AddChild(this.NodeFactory.CreateIdentifierNode(NameUtils.GetName(indexColumn.Name)));
            }
        }
        
        return clauseNode.AddChild(this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS, ""));
    }
}
