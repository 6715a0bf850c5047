/*
 * Supplies the drop half of a drop-and-recreate index change. It builds a generic DROP INDEX
 * statement for IndexToDrop and returns that tree as this clause's node.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table {
    public class DropIndexBuilder : ClauseBuilder<DropAndRecreateIndex> {
        public DropIndexBuilder() : base(NonTerminalType.DROP_INDEX)
        {
        }

        protected override Node BuildClause(DropAndRecreateIndex dropAndRecreateIndex) {
            var dropIndexStatement = new DropObjectStatement<IIndex>(KeyWords.INDEX);
            return dropIndexStatement.Build(dropAndRecreateIndex.IndexToDrop);
        }
    }
}
