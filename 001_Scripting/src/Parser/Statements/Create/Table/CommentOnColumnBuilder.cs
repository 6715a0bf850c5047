/*
 * Builds a complete COMMENT ON COLUMN <schema>.<table>.<column> IS <text>; statement as one
 * clause. It adds its own semicolon, which is why SetColumnCommentStatement uses it as its only
 * builder.
 */
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class CommentOnColumnBuilder() : ClauseBuilder<ColumnCommentDifference>(NonTerminalType.COMMENT)
    {
        protected override Node BuildClause(ColumnCommentDifference columnCommentDifferent)
        {
            // A blank comment becomes the NULL keyword. Otherwise single quotes are doubled, so
            // it's is stored as it''s inside the string constant.
            var commentText = string.IsNullOrWhiteSpace(columnCommentDifferent.Comment)
                ? NodeFactory.CreateKeywordNode(KeyWords.NULL)
                : NodeFactory.CreateStringConstantNode(columnCommentDifferent.Comment.Replace("'", "''"));

            // The three-part name is built as one identifier string, and each part passes through
            // NameUtils.GetName separately before being joined with dots.
            return ClauseTypeNode.AddChildren(
                [
                NodeFactory.CreateKeywordNode(KeyWords.COMMENT, KeyWords.ON, KeyWords.COLUMN),
                NodeFactory.CreateIdentifierNode($"{NameUtils.GetName(columnCommentDifferent.SchemaName)}.{NameUtils.GetName(columnCommentDifferent.TableName)}.{NameUtils.GetName(columnCommentDifferent.Name)}"),
                NodeFactory.CreateKeywordNode(KeyWords.IS), 
                commentText,
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON)
                ]);
        }
    }
}
