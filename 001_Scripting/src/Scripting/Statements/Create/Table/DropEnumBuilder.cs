/*
 * Supplies the drop half of a drop-and-recreate enum change. It builds a generic DROP TYPE
 * statement for EnumToDrop and returns that tree as this clause's node.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table {
    public class DropEnumBuilder : ClauseBuilder<DropAndRecreateEnum> {
        public DropEnumBuilder() : base(NonTerminalType.DROP_ENUM)
        {
        }

        protected override Node BuildClause(DropAndRecreateEnum dropAndRecreateEnum) {
            var dropEnumStatement = new DropObjectStatement<IEnum>(KeyWords.TYPE);
            return dropEnumStatement.Build(dropAndRecreateEnum.EnumToDrop);
        }
    }
}
