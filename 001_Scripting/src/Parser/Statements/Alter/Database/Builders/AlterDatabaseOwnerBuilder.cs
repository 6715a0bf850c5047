/*
 * Builds OWNER TO <owner> for ALTER DATABASE from NewOwner, passing OperatorTypes.NONE as the
 * operator argument.
 */
using System.Collections.Generic;
using Scripting.ParseTree;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database.Builders
{
    internal class AlterDatabaseOwnerBuilder()
        : ClauseBuilder<IDatabaseOwnerDifference>(NonTerminalType.DATABASE_OWNER)
    {
        protected override Node BuildClause(IDatabaseOwnerDifference statement)
        {
            // An unchanged owner yields a node from CreateEmptyNode, not null as the option
            // builders return.
            if (!statement.IsOwnerDifferent)
                return NodeFactory.CreateEmptyNode();

            return NodeFactory.CreateExpression(
                new List<KeyWords> { KeyWords.OWNER, KeyWords.TO }, 
                statement.NewOwner, 
                OperatorTypes.NONE);
        }
    }
}
