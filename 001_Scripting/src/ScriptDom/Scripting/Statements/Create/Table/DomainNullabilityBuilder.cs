/*
 * Maps a domain's nullability to a NOT NULL keyword node when nulls are disallowed, and to a null
 * node otherwise.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    class DomainNullabilityBuilder : ClauseBuilder<IDomain>
    {
        public DomainNullabilityBuilder() : base(NonTerminalType.DOMAIN_NULL)
        { }
        protected override Node BuildClause(IDomain domain)
        {

            if (!domain.AllowsNull)
            {
                return NodeFactory.CreateKeywordNode(KeyWords.NOTNULL);
            }
            // A nullable domain gets no NULL keyword, only the null node.
            return NodeFactory.CreateNullNode();

        }
    }
}
