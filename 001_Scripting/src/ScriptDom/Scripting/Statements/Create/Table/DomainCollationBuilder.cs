/*
 * Emits a COLLATE clause for a domain that has a collation name, and an empty node when it has
 * none.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using System;

namespace Scripting.Statements.Create.Table
{
    public class DomainCollationBuilder : ClauseBuilder<IDomain>
    {
        public DomainCollationBuilder() : base(NonTerminalType.DOMAIN_COLLATION) { }
        protected override Node BuildClause(IDomain domain)
        {
            // A null, empty or whitespace-only collation skips the clause node altogether;
            // otherwise the collation text follows COLLATE as a plain terminal.
            if (!String.IsNullOrWhiteSpace(domain.Collation))
            {
                return ClauseTypeNode.AddChildren(
                    NodeFactory.CreateKeywordNode(KeyWords.COLLATE),
                    NodeFactory.CreateTerminal(domain.Collation)
                    );
            }
            return NodeFactory.CreateEmptyNode();
        }
    }
}
