/*
 * Emits an identity clause for a column from its IdentityCol value, or an empty clause node when
 * the column is not an identity.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class IdentityConstraintBuilder : ClauseBuilder<IColumn>
    {
        public IdentityConstraintBuilder() : base(NonTerminalType.COLUMN_IDENTITY)
        {
        }

        protected override Node BuildClause(IColumn column)
        {
            if (column.IdentityCol == IdentityColType.None) return this.ClauseTypeNode;
            // GeneratedAlways maps to ALWAYS. Any other value that is not None maps to BY DEFAULT,
            // giving GENERATED BY DEFAULT AS IDENTITY.
            var type = column.IdentityCol == IdentityColType.GeneratedAlways
                ? KeyWords.ALWAYS
                : KeyWords.BY_DEFAULT;

            return this.ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.GENERATED, type,
                KeyWords.AS, KeyWords.IDENTITY));
        }
    }
}
