/*
 * Builds the ALLOW_CONNECTIONS option of ALTER DATABASE ... WITH from an options difference.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database.Builders
{
    internal class AlterDatabaseAllowConnectionsBuilder()
        : ClauseBuilder<IDatabaseOptionsDifference>(NonTerminalType.DATABASE_ALLOW_CONNECTIONS)
    {
        protected override ParseTree.Node? BuildClause(IDatabaseOptionsDifference statementModel)
        {
            // An unchanged setting returns null, so this option produces no clause node.
            if (!statementModel.IsAllowConnectionsDifferent)
                return null;

            return NodeFactory.CreateExpression(KeyWords.ALLOW_CONNECTIONS, statementModel.AllowConnectionsValue);
        }
    }
}
