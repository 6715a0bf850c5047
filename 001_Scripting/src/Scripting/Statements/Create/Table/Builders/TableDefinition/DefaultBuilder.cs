/*
 * Emits a column's DEFAULT clause from its Default text, or an empty clause node when no default
 * should be written.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class DefaultBuilder : ClauseBuilder<IColumn>
    {
        public DefaultBuilder() : base(NonTerminalType.COLUMN_DEFAULT)
        {
        }

        protected override Node BuildClause(IColumn column)
        {
            // Generated columns are skipped because GeneratedColumnBuilder uses Default as the
            // generation expression. Serial columns and blank defaults also give an empty node.
            if (column.IsGenerated || string.IsNullOrWhiteSpace(column.Default) || column.IsSerial)
            {
                return this.ClauseTypeNode;
            }

            return this.ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.DEFAULT),
                NodeFactory.CreateTerminal(column.Default));
        }
    }
}
