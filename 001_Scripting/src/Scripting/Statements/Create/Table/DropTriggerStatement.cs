/*
 * Builds DROP TRIGGER name ON table; as a fixed sequence. The trigger's name and its table come
 * from their own clause builders.
 */
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table {
    public class DropTriggerStatement : Statement<ITrigger>
    {

        public DropTriggerStatement() : base(
            new KeywordBuilder<ITrigger>(KeyWords.DROP),
            new KeywordBuilder<ITrigger>(KeyWords.TRIGGER),
            new TriggerNameClause(),
            new KeywordBuilder<ITrigger>(KeyWords.ON),
            new TriggerTableClause(),
            new StatementTerminatorBuilder<ITrigger>()
        ) {
        }
    }
}
