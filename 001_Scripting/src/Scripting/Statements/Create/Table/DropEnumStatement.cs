/*
 * Builds DROP TYPE name; for an enum, with the name from the shared nameable identifier builder.
 * The params constructor lets callers replace the whole clause list.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table {
    public class DropEnumStatement : Statement<IEnum>
    {
        public DropEnumStatement(params ClauseBuilder<IEnum>[] clauseBuilders) : base(clauseBuilders)
        {
        }
        
        public DropEnumStatement() : this(
            new KeywordBuilder<IEnum>(KeyWords.DROP),
            new KeywordBuilder<IEnum>(KeyWords.TYPE),
            new NameableIdentifierBuilder<IEnum>(),
            new StatementTerminatorBuilder<IEnum>()
        )
        {
        }
    }
}
