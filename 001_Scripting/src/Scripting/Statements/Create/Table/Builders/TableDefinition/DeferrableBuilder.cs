/*
 * Emits the deferral clause of a constraint. A deferrable constraint gives DEFERRABLE followed by
 * INITIALLY DEFERRED or INITIALLY IMMEDIATE. A constraint that is not deferrable gives a null
 * node.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class DeferrableBuilder<T> : ClauseBuilder<T> where T : IConstraint
    {
        public DeferrableBuilder() : base(NonTerminalType.DEFERRABLE)
        {
        }

        protected override Node BuildClause(T constraint)
        {
            // This returns a null node, not the empty clause node that several column builders
            // return.
            if (!constraint.Deferrable) return NodeFactory.CreateNullNode();
            return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.DEFERRABLE),
                constraint.InitiallyDeferred
                    ? NodeFactory.CreateKeywordNode(KeyWords.INITIALLY, KeyWords.DEFERRED)
                    : NodeFactory.CreateKeywordNode(KeyWords.INITIALLY, KeyWords.IMMEDIATE));
        }
    }
}
