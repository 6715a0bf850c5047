/*
 * Turns a domain's check constraints into child nodes of a DOMAIN_CHECK_CONSTRAINTS clause node,
 * each one built by a fresh CheckConstraintBuilder, in list order.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;
using System.Collections.Generic;

namespace Scripting.Statements.Create.Table
{
    class DomainCheckConstraintsBuilder : ClauseBuilder<IDomain>
    {
        public DomainCheckConstraintsBuilder() : base(NonTerminalType.DOMAIN_CHECK_CONSTRAINTS)
        { }
        protected override Node BuildClause(IDomain domain)
        {
            // A null constraint list is treated as empty, so the clause node is returned with no
            // children.
            foreach (var c in domain.CheckConstraints ?? new List<ICheckConstraint>())
            {
                ClauseTypeNode.AddChild(new CheckConstraintBuilder().Build(c));
            }
            return ClauseTypeNode;
        }
    }
}
