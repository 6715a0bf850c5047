using Scripting.Statements.Clauses;

namespace Scripting
{
    /// <summary>
    /// A whole SQL statement: its clauses built in order under one STATEMENT node.
    /// </summary>
    public abstract class Statement<T> : ClauseBuilder<T>
    {
        protected Statement(params ClauseBuilder<T>[] clauseBuilders) : base(NonTerminalType.STATEMENT, clauseBuilders)
        {
        }
    }
}
