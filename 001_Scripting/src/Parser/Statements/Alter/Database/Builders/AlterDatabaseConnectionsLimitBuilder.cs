/*
 * Builds the CONNECTION LIMIT option of ALTER DATABASE ... WITH from the ConnectionLimit value of
 * an options difference.
 */
using System.Collections.Generic;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database.Builders
{
    internal class AlterDatabaseConnectionsLimitBuilder()
        : ClauseBuilder<IDatabaseOptionsDifference>(NonTerminalType.DATABASE_CONNECTION_LIMIT)
    {
        protected override ParseTree.Node? BuildClause(IDatabaseOptionsDifference databaseOptionsDifference)
        {
            // An unchanged limit returns null, so this option produces no clause node.
            if (!databaseOptionsDifference.IsConnectionLimitDifferent)
                return null;

            // Both keywords are passed as a list because the option name is two words, and both
            // come before the value.
            return NodeFactory.CreateExpression(
                new List<KeyWords> { KeyWords.CONNECTION, KeyWords.LIMIT }, 
                databaseOptionsDifference.ConnectionLimit
                );
        }
    }
}
