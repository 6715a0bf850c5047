/*
 * Adds a DEFAULT clause that carries the domain's default expression text as a terminal.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using System;

namespace Scripting.Statements.Create.Table
{
    public class DomainDefaultBuilder : ClauseBuilder<IDomain>
    {
        public DomainDefaultBuilder() : base(NonTerminalType.DOMAIN_DEFAULT)
        {
        }
        protected override Node BuildClause(IDomain domain)
        {
            // A blank default returns the bare clause node with no children. The collation builder
            // differs here, returning an empty node for a blank value.
            if (String.IsNullOrWhiteSpace(domain.Default)) return ClauseTypeNode;
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.DEFAULT),
                NodeFactory.CreateTerminal(domain.Default)
            );
        }
    }
}
