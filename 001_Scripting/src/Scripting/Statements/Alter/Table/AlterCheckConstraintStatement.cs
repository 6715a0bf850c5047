/*
 * Builds an ALTER TABLE statement that replaces check constraints in one command.
 * AlterCheckConstraintsBuilder first writes a DROP CONSTRAINT entry for every constraint in
 * ConstraintsToDrop. It then hands ConstraintsToAdd to AddCheckConstraintsBuilder and nests the
 * resulting ADD list as the last child of the same clause node.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Create.Table.Builders.TableDefinition;
using Scripting.Statements.Clauses;
using Scripting.ParseTree;

namespace Scripting.Statements.Alter.Table
{
    public class AlterCheckConstraintStatement : Statement<AlterCheckConstraintsDifference>
    {
        public AlterCheckConstraintStatement() : base(new ClauseBuilder<AlterCheckConstraintsDifference>[]
        {
            new KeywordBuilder<AlterCheckConstraintsDifference>(KeyWords.ALTER),
            new KeywordBuilder<AlterCheckConstraintsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<AlterCheckConstraintsDifference>(),
            new AlterCheckConstraintsBuilder(),
            new StatementTerminatorBuilder<AlterCheckConstraintsDifference>()
        })
        { }
    }

    internal class AlterCheckConstraintsBuilder : ClauseBuilder<AlterCheckConstraintsDifference>
    {
        public AlterCheckConstraintsBuilder() : base(NonTerminalType.TABLE_CONSTRAINTS)
        { }

        protected override Node BuildClause(AlterCheckConstraintsDifference constraints)
        {
            // Every drop is followed by a comma, including the last one, because the add clause is
            // always appended after the drops.
            for (int constraintCounter = 0; constraintCounter < constraints.ConstraintsToDrop.Count; constraintCounter++)
            {
                var constraint = constraints.ConstraintsToDrop[constraintCounter];
                
                // For drops x and y followed by an addition z, the children read DROP CONSTRAINT x
                // , DROP CONSTRAINT y , and then the add subtree for z.
                ClauseTypeNode.AddChildren(new Node[]
                {
                        NodeFactory.CreateKeywordNode(KeyWords.DROP, KeyWords.CONSTRAINT),
                        NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.Name)),
                        NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA)
                });            
            }

            // A throwaway AddCheckConstraintsDifference carries only ConstraintsToAdd, which is
            // the only member the add builder reads. Its whole result becomes a single child node,
            // not a flattened list.
            ClauseTypeNode.AddChild(new AddCheckConstraintsBuilder().Build(new AddCheckConstraintsDifference() { ConstraintsToAdd = constraints.ConstraintsToAdd }));

            return ClauseTypeNode;
        }
    }
}
