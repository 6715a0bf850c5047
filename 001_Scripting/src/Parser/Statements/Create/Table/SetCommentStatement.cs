/*
 * A comment statement built by one CommentOnObjectBuilder keyed on the model's ObjectType, passing
 * false as its second argument.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class SetCommentStatement() : Statement<ICommentDifference>
        (new CommentOnObjectBuilder<ICommentDifference>(c => c.ObjectType, false))
    {
    }
}
