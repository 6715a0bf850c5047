/*
 * Builds CREATE OPERATOR FAMILY name USING access_method; from a fixed list of clause builders.
 * The parameterless constructor supplies that list, while the params constructor lets callers pass
 * their own builders in order.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class CreateOperatorFamilyStatement : Statement<IOperatorFamily>
{
    public CreateOperatorFamilyStatement(params ClauseBuilder<IOperatorFamily>[] clauseBuilders) : base(clauseBuilders)
    {
    }

    public CreateOperatorFamilyStatement() : this(new KeywordBuilder<IOperatorFamily>(KeyWords.CREATE),
        new KeywordBuilder<IOperatorFamily>(KeyWords.OPERATOR_FAMILY),
        new NameableIdentifierBuilder<IOperatorFamily>(),
        new KeywordBuilder<IOperatorFamily>(KeyWords.USING),
        new IdentifierBuilder<IOperatorFamily>(o => o.AccessMethod),
        new StatementTerminatorBuilder<IOperatorFamily>())
    {
    }
}
