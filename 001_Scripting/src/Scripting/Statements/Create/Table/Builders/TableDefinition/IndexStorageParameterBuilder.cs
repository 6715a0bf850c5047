/*
 * Emits the WITH ( … ) storage parameter list for the index behind a unique or primary key
 * constraint. A null or empty parameter list gives a null node.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class IndexStorageParameterBuilder<T> : ClauseBuilder<T> where T : IUniqueConstraint
    {
        /// <summary>
        /// It uses the INDEX_TABLESPACE clause type, the same one that IndexTablespaceBuilder uses.
        /// </summary>
        public IndexStorageParameterBuilder() : base(NonTerminalType.INDEX_TABLESPACE)
        {
        }

        protected override Node BuildClause(T constraint)
        {
            if (constraint.StorageParameters != null && constraint.StorageParameters.Count > 0)
            {
                var node = this.ClauseTypeNode;
                node.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.WITH),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS));

                // Parameters are separated by commas, so two parameters give WITH ( p1 = v1 , p2 =
                // v2 ).
                for (int i = 0; i < constraint.StorageParameters.Count; i++)
                {
                    if (i > 0) node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
                    var storageParameter = constraint.StorageParameters[i];
                    // A value that parses as an int is passed as a number, so "70" becomes 70. Any
                    // other text, such as "on", is passed as a string, so NodeFactory may render
                    // the two differently.
                    node.AddChildren(NodeFactory.CreateExpression(NodeFactory.CreateIdentifierNode(storageParameter.Name),
                        int.TryParse(storageParameter.Value, out int numericValue) ? numericValue : storageParameter.Value));

                }

                return node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));
            }

            return NodeFactory.CreateNullNode();
        }
    }
}
