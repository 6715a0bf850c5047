/*
 * A statement whose only builder, CommentOnColumnBuilder, produces the whole comment statement.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class SetColumnCommentStatement() : Statement<ColumnCommentDifference>
        (new CommentOnColumnBuilder())
    { }
}
