/*
 * Builds a named primary key constraint: CONSTRAINT and the name, PRIMARY KEY, and a
 * comma-separated column list in parentheses. Storage parameter, index tablespace and deferrable
 * builders are passed as children for the options that follow.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class PrimaryKeyConstraintBuilder : ClauseBuilder<IPrimaryKeyConstraint>
    {
        /// <summary>
        /// The child builders are listed as storage parameters, index tablespace, then deferral.
        /// Their output order depends on ClauseBuilder.
        /// </summary>
        public PrimaryKeyConstraintBuilder() : base(NonTerminalType.TABLE_CONSTRAINT,
            new IndexStorageParameterBuilder<IPrimaryKeyConstraint>(), new IndexTablespaceBuilder<IPrimaryKeyConstraint>(),
            new DeferrableBuilder<IPrimaryKeyConstraint>())
        {
        }

        protected override Node BuildClause(IPrimaryKeyConstraint constraint)
        {
            // A table without a primary key gives a null node instead of throwing.
            if (constraint == null) return NodeFactory.CreateNullNode();

            var node = ClauseTypeNode;
            node.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.CONSTRAINT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.Name)));
            node.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.PRIMARYKEY),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS));


            // Columns keep the constraint's own order, and a comma goes before every column after
            // the first.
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
