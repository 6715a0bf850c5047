/*
 * A function comment statement built by one CommentOnFunctionBuilder created with true, using the
 * IFunction itself as the model.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class SetFunctionCommentStatement : Statement<IFunction>
    {
        public SetFunctionCommentStatement() : base(new CommentOnFunctionBuilder(true))
        { }
    }
}
