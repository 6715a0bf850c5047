/*
 * Builds the constraint list of an ALTER TABLE statement that drops foreign key constraints. It
 * writes a DROP CONSTRAINT entry for each constraint, named through NameUtils.GetName, and
 * separates the entries with commas. DropForeignKeyConstraintStatement wraps this list with the
 * table name and the terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Alter.Table
{
    internal class DropForeignKeyConstraintsBuilder : ClauseBuilder<DropForeignKeyConstraintsDifference>
    {
        public DropForeignKeyConstraintsBuilder() : base(NonTerminalType.TABLE_CONSTRAINTS)
        { }

        protected override Node BuildClause(DropForeignKeyConstraintsDifference constraints)
        {
            // Commas are written only before the second and later entries, so fk1 and fk2 give
            // DROP CONSTRAINT fk1 , DROP CONSTRAINT fk2. With no constraints, the node stays
            // empty.
            for (int constraintCounter = 0; constraintCounter < constraints.ConstraintsToDrop.Count; constraintCounter++)
            {
                if (constraintCounter > 0)
                {
                    ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
                }

                var constraint = constraints.ConstraintsToDrop[constraintCounter];

                ClauseTypeNode.AddChildren(new Node[]
                {
                                        NodeFactory.CreateKeywordNode(KeyWords.DROP, KeyWords.CONSTRAINT),
                                        NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.Name))
                });
            }

            return ClauseTypeNode;
        }
    }
}
