/*
 * Builds one SET statement per configuration parameter inside a single clause node. Each statement
 * has the keyword, the parameter name, TO, the value and its own terminator.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class SetParametersClause : ClauseBuilder<IConfigurationParameters>
    {
        public SetParametersClause() : base(NonTerminalType.CONFIGURATION_PARAMETERS)
        {
        }

        protected override Node BuildClause(IConfigurationParameters configurationParameters)
        {
            // Each parameter becomes its own SET name TO value statement. The value is emitted as
            // a string constant, and the terminator is built from an empty string. An empty
            // Parameters collection leaves the node with no children.
            foreach (IConfigurationParameter parameter in configurationParameters.Parameters)
            {
                ClauseTypeNode.AddChildren(
                    NodeFactory.CreateKeywordNode(KeyWords.SET),
                    NodeFactory.CreateIdentifierNode(parameter.Name),
                    NodeFactory.CreateKeywordNode(KeyWords.TO),
                    NodeFactory.CreateStringConstantNode(parameter.Value),
                    new StatementTerminatorBuilder<string>().Build("")
                );
            }

            return ClauseTypeNode;
        }
    }
}
