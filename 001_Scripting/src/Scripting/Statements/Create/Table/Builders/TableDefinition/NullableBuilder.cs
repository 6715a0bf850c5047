/*
 * Always returns a null node, whatever the column, so the nullability slot under COLUMN_CONSTRAINT
 * adds nothing to the output.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class NullableBuilder : ClauseBuilder<IColumn>
    {
        public NullableBuilder() : base(NonTerminalType.COLUMN_NULL)
        {
        }

        protected override Node BuildClause(IColumn column)
        {
            return NodeFactory.CreateNullNode();
        }
    }
}
