/*
 * Builds the parse-tree fragment for a schema-qualified function name, pairing a SCHEMA_NAME
 * clause with the function's identifier.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class FunctionNameClause : ClauseBuilder<IFunction>
    {
        public FunctionNameClause()
            : base(NonTerminalType.FUNCTION_NAME)
        {
        }

        protected override Node BuildClause(IFunction function)
        {
            // The dot sits inside the schema clause, after the schema identifier.
            var schemaNameNode = NodeFactory.CreateClause(NonTerminalType.SCHEMA_NAME)
                .AddChildren(
                    NodeFactory.CreateIdentifierNode(function.SchemaName.GetName()),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.DOT)
                );

            var functionNameNode = NodeFactory.CreateIdentifierNode(function.Name);

            // The schema clause goes before the function identifier, so a schema s and function f
            // read as s . f.
            return NodeFactory.CreateNonTerminal()
                .AddChildren(schemaNameNode, functionNameNode);
        }
    }
}
