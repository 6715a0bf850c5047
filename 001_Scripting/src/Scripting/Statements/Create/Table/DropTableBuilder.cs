/*
 * Supplies the drop half of a drop-and-recreate table change. It builds a generic DROP TABLE
 * statement for TableToDrop and returns that tree as this clause's node.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table {
    public class DropTableBuilder : ClauseBuilder<DropAndRecreateTable> {
        public DropTableBuilder() : base(NonTerminalType.DROP_TABLE)
        {
        }

        protected override Node BuildClause(DropAndRecreateTable dropAndRecreateTable) {
            var dropTableStatement = new DropObjectStatement<ITable>(KeyWords.TABLE);
            return dropTableStatement.Build(dropAndRecreateTable.TableToDrop);
        }
    }
}
