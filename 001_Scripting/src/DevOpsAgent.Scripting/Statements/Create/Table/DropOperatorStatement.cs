/*
 * Builds the DROP OPERATOR statement for an operator as a fixed sequence of clause builders. The
 * sequence is the keywords, the operator name, the left and right operand type names inside
 * parentheses separated by a comma, and a statement terminator. Both type slots are always filled.
 */
using DatabaseObjects;

using Scripting.Statements.Clauses;


namespace Scripting.Statements.Create.Table
{
    public class DropOperatorStatement : Statement<IOperator>
    {
        public DropOperatorStatement() : base(new ClauseBuilder<IOperator>[]
        {
            new KeywordBuilder<IOperator>(KeyWords.DROP),
            new KeywordBuilder<IOperator>(KeyWords.OPERATOR),
            new OperatorNameClause(),
            new SpecialCharacterBuilder<IOperator>(SpecialCharacterTypes.OPEN_PARENTHESIS),
            new IdentifierBuilder<IOperator>(o => OpTypeName(o.LeftType)),
            new SpecialCharacterBuilder<IOperator>(SpecialCharacterTypes.COMMA),
            new IdentifierBuilder<IOperator>(o => OpTypeName(o.RightType)),
            new SpecialCharacterBuilder<IOperator>(SpecialCharacterTypes.CLOSE_PARENTHESIS),
            new StatementTerminatorBuilder<IOperator>()
        })
        {
        }

        private static string OpTypeName(IDataTypeName t)
        {
            // A null type or a blank type name becomes the literal NONE, so an operator with only
            // one operand still fills both slots. For example, a null left type with a right type
            // named int yields NONE in the left slot and the common name of int in the right.
            if (t == null || string.IsNullOrWhiteSpace(t.Name))
            {
                return "NONE";
            }
            return NameUtils.GetDatatypeCommonName(t.Name);
        }
    }
}
