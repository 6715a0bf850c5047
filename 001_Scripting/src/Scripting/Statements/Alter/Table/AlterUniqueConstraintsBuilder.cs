/*
 * Builds the clause that replaces unique constraints within a single ALTER TABLE. Each constraint
 * in ConstraintsToDrop becomes a DROP CONSTRAINT entry with a trailing comma. ConstraintsToAdd is
 * then passed to AddUniqueConstraintsBuilder, whose output is nested as the clause node's last
 * child.
 */
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Alter.Table
{
    internal class AlterUniqueConstraintsBuilder : ClauseBuilder<AlterUniqueConstraintsDifference>
    {
        public AlterUniqueConstraintsBuilder() : base(NonTerminalType.TABLE_CONSTRAINTS)
        { }

        protected override Node BuildClause(AlterUniqueConstraintsDifference constraints)
        {
            // Every drop ends in a comma, including the last one, since the add subtree is always
            // appended after them. Drops u1 and u2 give DROP CONSTRAINT u1 , DROP CONSTRAINT u2 ,
            // followed by the additions.
            for (int constraintCounter = 0; constraintCounter < constraints.ConstraintsToDrop.Count; constraintCounter++)
            {
                var constraint = constraints.ConstraintsToDrop[constraintCounter];

                ClauseTypeNode.AddChildren(new Node[]
                {
                        NodeFactory.CreateKeywordNode(KeyWords.DROP, KeyWords.CONSTRAINT),
                        NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.Name)),
                        NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA)
                });
            }

            // Only ConstraintsToAdd is copied into the new difference, because that is what the
            // add builder consumes.
            ClauseTypeNode.AddChild(new AddUniqueConstraintsBuilder().Build(new AddUniqueConstraintsDifference()
            {
                ConstraintsToAdd = constraints.ConstraintsToAdd
            }));

            return ClauseTypeNode;
        }
    }
}
