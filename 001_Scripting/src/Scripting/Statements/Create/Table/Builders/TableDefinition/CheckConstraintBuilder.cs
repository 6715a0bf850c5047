/*
 * Builds one named check constraint. It emits CONSTRAINT and the name, then adds the CHECK keyword
 * and parentheses only where the stored expression text lacks them.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class CheckConstraintBuilder : ClauseBuilder<ICheckConstraint>
    {
        public CheckConstraintBuilder() : base(NonTerminalType.TABLE_CONSTRAINT)
        {
        }

        protected override Node BuildClause(ICheckConstraint constraint)
        {
            var node = ClauseTypeNode;
            node.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.CONSTRAINT),
                NodeFactory.CreateIdentifierNode(
                    NameUtils.GetName(constraint.Name)));

            // A null expression becomes empty, and surrounding whitespace is trimmed so that the
            // prefix tests below see the first real character.
            var expression = (constraint.Expression ?? "").Trim();

            // If the text already begins with the CHECK keyword, it is emitted unchanged so the
            // keyword is not doubled.
            if (expression.StartsWith(KeyWords.CHECK.DisplayName))
            {
                node.AddChild(NodeFactory.CreateValueExpression(expression));
            }
            else if (expression.StartsWith("("))
            {
                node.AddChildren(
                    NodeFactory.CreateKeywordNode(KeyWords.CHECK),
                    NodeFactory.CreateValueExpression(expression));
            }
            else
            {
                // For the text "a > 0", this produces CHECK ( a > 0 ). An empty expression also
                // lands here and gives CHECK ( ).
                node.AddChildren(
                    NodeFactory.CreateKeywordNode(KeyWords.CHECK),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
                    NodeFactory.CreateValueExpression(expression),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));
            }

            return node;
        }
    }
}
