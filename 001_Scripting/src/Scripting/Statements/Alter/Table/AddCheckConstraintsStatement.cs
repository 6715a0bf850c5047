/*
 * Builds the ALTER TABLE statement that adds check constraints. The statement lists five clause
 * builders in the order they are written out: ALTER, TABLE, the table's name, the constraint list,
 * and the terminator. AddCheckConstraintsBuilder fills the constraint-list node with one ADD entry
 * per constraint, and CheckConstraintBuilder supplies each constraint's body.
 * AlterCheckConstraintsBuilder also calls this builder to append its additions after its drops.
 */
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Create.Table.Builders.TableDefinition;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AddCheckConstraintsStatement : Statement<AddCheckConstraintsDifference>
    {
        public AddCheckConstraintsStatement() : base(new ClauseBuilder<AddCheckConstraintsDifference>[]
        {
            new KeywordBuilder<AddCheckConstraintsDifference>(KeyWords.ALTER),
            new KeywordBuilder<AddCheckConstraintsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<AddCheckConstraintsDifference>(),
            new AddCheckConstraintsBuilder(),
            new StatementTerminatorBuilder<AddCheckConstraintsDifference>()
        })
        { }
    }

    internal class AddCheckConstraintsBuilder : ClauseBuilder<AddCheckConstraintsDifference>
    {
        public AddCheckConstraintsBuilder() : base(NonTerminalType.TABLE_CONSTRAINTS)
        { }

        protected override Node BuildClause(AddCheckConstraintsDifference constraints)
        {
            // Commas go only between entries, so constraints a and b give ADD a , ADD b. An empty
            // ConstraintsToAdd list leaves the clause node without children.
            for (int constraintCounter = 0; constraintCounter < constraints.ConstraintsToAdd.Count; constraintCounter++)
            {
                if (constraintCounter > 0)
                {
                    ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
                }

                var constraint = constraints.ConstraintsToAdd[constraintCounter];

                // Each entry is the ADD keyword followed by the subtree that a new
                // CheckConstraintBuilder builds for that one constraint.
                ClauseTypeNode.AddChildren(new Node[]
                {
                    NodeFactory.CreateKeywordNode(KeyWords.ADD),
                    new CheckConstraintBuilder().Build(constraint)
                });
            }       

            return ClauseTypeNode;
        }
    }
}
