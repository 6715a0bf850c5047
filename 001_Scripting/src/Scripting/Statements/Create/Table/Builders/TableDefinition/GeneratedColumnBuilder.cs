/*
 * Emits the clause for a stored generated column, using the column's Default text as the
 * generation expression. Non-generated columns give an empty clause node.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class GeneratedColumnBuilder : ClauseBuilder<IColumn>
    {
        /// <summary>
        /// This shares the COLUMN_DEFAULT clause type with DefaultBuilder. DefaultBuilder stays
        /// empty for generated columns, so only one of the two emits anything.
        /// </summary>
        public GeneratedColumnBuilder() : base(NonTerminalType.COLUMN_DEFAULT)
        {
        }

        protected override Node BuildClause(IColumn column)
        {
            if (!column.IsGenerated) return this.ClauseTypeNode;
            // A Default of "a * 2" gives GENERATED ALWAYS AS ( a * 2 ) STORED.
            return this.ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.GENERATED, KeyWords.ALWAYS, KeyWords.AS),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
                NodeFactory.CreateTerminal(column.Default),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS),
                NodeFactory.CreateKeywordNode(KeyWords.STORED));
        }
    }
}
