/*
 * Builds DROP TABLE name; from four fixed clauses. The params constructor lets callers pass a
 * different clause list, and the parameterless one passes this default order.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table {
    public class DropTableStatement : Statement<ITable> {
        public DropTableStatement(params ClauseBuilder<ITable>[] clauseBuilders) : base(
            clauseBuilders) {
        }

        public DropTableStatement() : this(
                new KeywordBuilder<ITable>(KeyWords.DROP),
                new KeywordBuilder<ITable>(KeyWords.TABLE),
                new NameableIdentifierBuilder<ITable>(),
                new StatementTerminatorBuilder<ITable>()
            ) {
        }
    }
}
