using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database.Builders
{
    internal class AlterDatabaseConfigurationParameterBuilder() : ClauseBuilder<IDatabaseConfigurationParameterDifference>(NonTerminalType.DATABASE_CONFIGURATION_PARAMETER)
    {
        protected override ParseTree.Node BuildClause(IDatabaseConfigurationParameterDifference statement)
        {
            // An unchanged parameter returns the bare clause node with no children, where the
            // option builders return null instead.
            if (!statement.ParameterIsDifferent)
                return ClauseTypeNode;

            // The children are added in the written order of keyword, name, equals sign and quoted
            // value.
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.SET),
                NodeFactory.CreateIdentifierNode(statement.ParameterName),
                NodeFactory.CreateOperatorNode(OperatorTypes.EQUALS),
                NodeFactory.CreateStringConstantNode(statement.ParameterValue.ToString())
                );
        }
    }
}
