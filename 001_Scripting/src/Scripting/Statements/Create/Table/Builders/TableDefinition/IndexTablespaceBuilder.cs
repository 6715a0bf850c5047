/*
 * Emits USING INDEX TABLESPACE with the constraint's tablespace identifier. A null, empty or
 * whitespace-only tablespace gives a null node.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class IndexTablespaceBuilder<T> : ClauseBuilder<T> where T : IUniqueConstraint
    {
        public IndexTablespaceBuilder() : base(NonTerminalType.INDEX_TABLESPACE)
        {
        }

        protected override Node BuildClause(T constraint)
        {
            if (string.IsNullOrWhiteSpace(constraint.IndexTablespace))
                return NodeFactory.CreateNullNode();

            return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.USING_INDEX_TABLESPACE),
                NodeFactory.CreateIdentifierNode(constraint.IndexTablespace));
        }
    }
}
