/*
 * Builds a named unique constraint: CONSTRAINT and the name, UNIQUE, and a comma-separated column
 * list in parentheses. Storage parameter, index tablespace and deferrable builders are passed as
 * children for the index and deferral options.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class UniqueConstraintBuilder : ClauseBuilder<IUniqueConstraint>
    {
        public UniqueConstraintBuilder() : base(NonTerminalType.TABLE_CONSTRAINT,
            new IndexStorageParameterBuilder<IUniqueConstraint>(), new IndexTablespaceBuilder<IUniqueConstraint>(),
            new DeferrableBuilder<IUniqueConstraint>())
        {
        }

        /// <summary>
        /// Unlike the primary key builder, this method has no null check, so it relies on the
        /// caller passing only existing constraints.
        /// </summary>
        protected override Node BuildClause(IUniqueConstraint constraint)
        {
            var node = ClauseTypeNode;
            node.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.CONSTRAINT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.Name)));
            node.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.UNIQUE),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS));


            // Columns keep the constraint's order. Columns a and b give UNIQUE ( a , b ).
            for (int i = 0; i < constraint.Columns.Count; i++)
            {
                if (i > 0)
                    node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                node.AddChild(NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.Columns[i].Name)));
            }

            node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));

            return node;
        }
    }
}
