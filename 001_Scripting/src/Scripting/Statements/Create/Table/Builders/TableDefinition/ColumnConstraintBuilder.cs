/*
 * Groups the per-column constraint pieces under a COLUMN_CONSTRAINT node by passing nullability,
 * default, identity and generated-expression builders as children, in that order.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class ColumnConstraintBuilder : ClauseBuilder<IColumn>
    {
        public ColumnConstraintBuilder()
            : base(NonTerminalType.COLUMN_CONSTRAINT, new NullableBuilder(), new DefaultBuilder(), new IdentityConstraintBuilder(),
                new GeneratedColumnBuilder())
        {
        }
    }
}
