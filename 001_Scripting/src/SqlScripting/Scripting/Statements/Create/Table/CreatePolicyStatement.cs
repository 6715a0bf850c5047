/*
 * Defines the CREATE POLICY statement as an ordered list of clause builders. The list runs from
 * the header and name, through the table, the restrictive marker, the command, the roles and the
 * USING and WITH CHECK expressions, to the terminator.
 */
using DatabaseObjects;

using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class CreatePolicyStatement : Statement<IPolicy>
    {
        /// <summary>
        /// Lets a caller supply a different builder sequence in place of the default one.
        /// </summary>
        public CreatePolicyStatement(params ClauseBuilder<IPolicy>[] clauseBuilders) : base(clauseBuilders)
        {
        }

        /// <summary>
        /// AS and RESTRICTIVE are both gated on !Permissive, so a permissive policy omits the pair
        /// and a restrictive one gets AS RESTRICTIVE.
        /// </summary>
        public CreatePolicyStatement() : this(new ClauseBuilder<IPolicy>[]
        {
            new KeywordBuilder<IPolicy>(KeyWords.CREATE),
            new KeywordBuilder<IPolicy>(KeyWords.POLICY),
            new IdentifierBuilder<IPolicy>(p => p.Name),
            new PolicyOnTableClause(),
            new KeywordBuilder<IPolicy>(KeyWords.AS, p => !p.Permissive),
            new KeywordBuilder<IPolicy>(KeyWords.RESTRICTIVE, p => !p.Permissive),
            new PolicyCommandClause(),
            new PolicyRolesClause(),
            new PolicyUsingClause(),
            new PolicyWithCheckClause(),
            new StatementTerminatorBuilder<IPolicy>(),
        })
        {
        }
    }
}
