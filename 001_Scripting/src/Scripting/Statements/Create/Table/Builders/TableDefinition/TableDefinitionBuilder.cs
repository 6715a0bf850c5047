/*
 * Builds the full table definition clause: parentheses around the scriptable columns and the table
 * constraints. It includes a foreign key builder, so foreign keys appear after primary key, check
 * and unique constraints.
 */
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class TableDefinitionBuilder : ClauseBuilder<DatabaseObjects.ITable>
    {
        /// <summary>
        /// Here TableConstraintsBuilder receives a ForeignKeyConstraintBuilder, which is the only
        /// difference from DeployTableDefinitionBuilder.
        /// </summary>
        public TableDefinitionBuilder(ScriptingOptions scriptingOptions) : base(NonTerminalType.TABLE_DEFINITION,
            new SpecialCharacterBuilder<DatabaseObjects.ITable>(SpecialCharacterTypes.OPEN_PARENTHESIS,
                NonTerminalType.TABLE_DEFINITION_OPEN_PARENTHESIS),
            new ColumnsBuilder<DatabaseObjects.ITable>(new ColumnBuilder(), scriptingOptions),
            new TableConstraintsBuilder(new CheckConstraintBuilder(), new UniqueConstraintBuilder(),
                new PrimaryKeyConstraintBuilder(), new ForeignKeyConstraintBuilder()),
            new SpecialCharacterBuilder<DatabaseObjects.ITable>(SpecialCharacterTypes.CLOSE_PARENTHESIS,
                NonTerminalType.TABLE_DEFINITION_CLOSE_PARENTHESIS))
        {
        }
    }
}
