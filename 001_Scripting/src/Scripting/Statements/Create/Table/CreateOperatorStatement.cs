/*
 * Builds CREATE OPERATOR name ( ... ); by wrapping one builder per attribute between parenthesis
 * builders, in the same order as CreateOperatorSqlWriter: function, left and right arguments,
 * commutator, negator, restrict, join, hashes, merges. The params constructor accepts a custom
 * builder list.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class CreateOperatorStatement : Statement<IOperator>
{
    public CreateOperatorStatement(params ClauseBuilder<IOperator>[] clauseBuilders) : base(clauseBuilders)
    {
    }

    public CreateOperatorStatement() : this(new KeywordBuilder<IOperator>(KeyWords.CREATE),
        new KeywordBuilder<IOperator>(KeyWords.OPERATOR),
        new OperatorNameClause(),
        new SpecialCharacterBuilder<IOperator>(SpecialCharacterTypes.OPEN_PARENTHESIS),
        new OperatorFunctionClause(),
        new OperatorLeftArgClause(),
        new OperatorRightArgClause(),
        new OperatorCommutatorClause(),
        new OperatorNegatorClause(),
        new OperatorRestrictClause(),
        new OperatorJoinClause(),
        new OperatorHashesClause(),
        new OperatorMergesClause(),
        new SpecialCharacterBuilder<IOperator>(SpecialCharacterTypes.CLOSE_PARENTHESIS),
        new StatementTerminatorBuilder<IOperator>())
    {
    }
}
