/*
 * Builds DROP MATERIALIZED VIEW name; from four fixed clauses. The params constructor lets callers
 * pass a different clause list, and the parameterless one passes this default order.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class DropMaterializedViewStatement : Statement<IMaterializedView>
    {
        public DropMaterializedViewStatement(params ClauseBuilder<IMaterializedView>[] clauseBuilders) : base(
            clauseBuilders) {
        }

        public DropMaterializedViewStatement() : this(
                new KeywordBuilder<IMaterializedView>(KeyWords.DROP),
                new KeywordBuilder<IMaterializedView>(KeyWords.MATERIALIZED_VIEW),
                new NameableIdentifierBuilder<IMaterializedView>(),
                new StatementTerminatorBuilder<IMaterializedView>()
            ) {
        }
    }
}
