/*
 * Builds SET TABLESPACE <name> for ALTER DATABASE. It checks for no difference, and the new
 * tablespace name becomes an identifier node, passed with OperatorTypes.NONE.
 */
using System.Collections.Generic;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database.Builders
{
    internal class AlterDatabaseTablespaceBuilder()
        : ClauseBuilder<IDatabaseTablespaceDifference>(NonTerminalType.Database_TABLESPACE)
    {
        protected override ParseTree.Node BuildClause(IDatabaseTablespaceDifference statement)
        {
            return NodeFactory.CreateExpression(
                new List<KeyWords> { KeyWords.SET, KeyWords.TABLESPACE }, 
                NodeFactory.CreateIdentifierNode(statement.NewTablespaceName), 
                OperatorTypes.NONE);
        }
    }
}
