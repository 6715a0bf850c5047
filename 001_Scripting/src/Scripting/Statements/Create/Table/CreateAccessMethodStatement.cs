/*
 * Describes CREATE ACCESS METHOD as clause builders over an access method. The parameterless
 * constructor supplies the fixed sequence, and the other constructor lets a caller pass its own.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

// CREATE ACCESS METHOD name TYPE INDEX HANDLER handler_function;
public class CreateAccessMethodStatement : Statement<IAccessMethod>
{
    public CreateAccessMethodStatement(params ClauseBuilder<IAccessMethod>[] clauseBuilders) : base(clauseBuilders)
    {
    }

    /// <summary>
    /// The type is always written as INDEX, whatever the access method's AmType holds, and the
    /// identifier comes from Name.
    /// </summary>
    public CreateAccessMethodStatement() : this(
        new KeywordBuilder<IAccessMethod>(KeyWords.CREATE),
        new KeywordBuilder<IAccessMethod>(KeyWords.ACCESS_METHOD),
        new IdentifierBuilder<IAccessMethod>(a => a.Name),
        new KeywordBuilder<IAccessMethod>(KeyWords.TYPE),
        new KeywordBuilder<IAccessMethod>(KeyWords.INDEX),
        new AccessMethodHandlerClause(),
        new StatementTerminatorBuilder<IAccessMethod>())
    {
    }
}
