/*
 * Builds RENAME TO <new name> for ALTER DATABASE. It checks for no difference, so every model
 * passed in produces a rename clause, with NewNameValue as an identifier node.
 */
using System.Collections.Generic;
using Scripting.ParseTree;
using Scripting.ScriptableDifferences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database.Builders
{
    internal class AlterDatabaseNameBuilder()
        : ClauseBuilder<IDatabaseNameDifference>(NonTerminalType.DATABASE_RENAME)
    {
        protected override Node? BuildClause(IDatabaseNameDifference databaseNameDifference)
        {
            // Passes OperatorTypes.NONE as the operator argument, in contrast to the EQUALS node
            // used for configuration parameters.
            return NodeFactory.CreateExpression(
                new List<KeyWords> { KeyWords.RENAME, KeyWords.TO }, 
                NodeFactory.CreateIdentifierNode(databaseNameDifference.NewNameValue), 
                OperatorTypes.NONE);
        }
    }
}
