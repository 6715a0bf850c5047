using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class CreateIndexStatement : Statement<IIndex>
{
    public CreateIndexStatement(params ClauseBuilder<IIndex>[] clauseBuilders) : base(clauseBuilders)
    {
    }

}
