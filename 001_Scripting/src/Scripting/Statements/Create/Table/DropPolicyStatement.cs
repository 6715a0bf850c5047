/*
 * Builds DROP POLICY name followed by the table clause. It takes the policy's Name through a plain
 * identifier builder, not the nameable builder, and PolicyTableBuilder supplies the table part.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class DropPolicyStatement : Statement<IPolicy>
    {
        public DropPolicyStatement(params ClauseBuilder<IPolicy>[] clauseBuilders) : base(
            clauseBuilders) {
        }

        public DropPolicyStatement() : this(
                new KeywordBuilder<IPolicy>(KeyWords.DROP),
                new KeywordBuilder<IPolicy>(KeyWords.POLICY),
                new IdentifierBuilder<IPolicy>(p=>p.Name),
                new PolicyTableBuilder(),
                new StatementTerminatorBuilder<IPolicy>()
            )
        {
        }
    }
}
