/*
 * Builds a named foreign key constraint: CONSTRAINT and the name, FOREIGN KEY with the local
 * column list, then REFERENCES with the schema-qualified referenced table and its column list.
 * Optional MATCH, ON DELETE and ON UPDATE clauses are added only when they differ from their
 * defaults. GetAction maps referential actions to keywords. The DeferrableBuilder child passed to
 * the base constructor handles deferral.
 */
using DatabaseObjects;
using MatchType = DatabaseObjects.MatchType;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class ForeignKeyConstraintBuilder : ClauseBuilder<IForeignKeyConstraint>
    {
        /// <summary>
        /// The deferrable child is given to the base class. How and where its output is placed
        /// depends on ClauseBuilder.
        /// </summary>
        public ForeignKeyConstraintBuilder() : base(NonTerminalType.TABLE_CONSTRAINT,
            new DeferrableBuilder<IForeignKeyConstraint>())
        {
        }

        protected override Node BuildClause(IForeignKeyConstraint constraint)
        {
            var node = ClauseTypeNode;

            node.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.CONSTRAINT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.Name)));
            node.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.FOREIGNKEY),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS));

            // Column names are separated by commas. The first name gets no comma, so (a, b)
            // becomes ( a , b ).
            for (var i = 0; i < constraint.Columns.Count; i++)
            {
                if (i > 0)
                    node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                node.AddChild(NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.Columns[i].Name)));
            }

            node.AddChildren(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS),
                NodeFactory.CreateKeywordNode(KeyWords.REFERENCES));
            // The referenced table's schema and name are combined into one DatabaseObjectName, so
            // NameUtils can qualify the identifier.
            node.AddChildren(
                NodeFactory.CreateIdentifierNode(
                    NameUtils.GetName(new DatabaseObjectName
                    {
                        SchemaName = constraint.ReferencedTableSchema,
                        Name = constraint.ReferencedTable
                    })),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS));

            // The referenced columns follow the same comma rule as the local columns. The two
            // lists are written separately, with no check that their lengths match.
            for (var i = 0; i < constraint.ReferencedColumns.Count; i++)
            {
                if (i > 0)
                    node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                node.AddChild(NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.ReferencedColumns[i].Name)));
            }

            node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));

            // MATCH SIMPLE is left out. Full maps to MATCH FULL, and any other non-Simple value
            // maps to MATCH PARTIAL.
            if (constraint.MatchType != MatchType.Simple)
            {
                var matchType = constraint.MatchType == MatchType.Full ? KeyWords.MATCH_FULL : KeyWords.MATCH_PARTIAL;
                node.AddChild(NodeFactory.CreateKeywordNode(matchType));
            }

            // NO ACTION is left out, so only Cascade, Restrict, SetNull, SetDefault or other
            // values add an ON DELETE clause.
            if (constraint.OnDelete != ReferencedColumnChangeActionType.NoAction)
            {
                var action = this.GetAction(constraint.OnDelete);

                node.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ON_DELETE),
                    NodeFactory.CreateKeywordNode(action));
            }

            // ON UPDATE follows the same rule as ON DELETE, and it always comes after it.
            if (constraint.OnUpdate != ReferencedColumnChangeActionType.NoAction)
            {
                var action = this.GetAction(constraint.OnUpdate);

                node.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ON_UPDATE),
                    NodeFactory.CreateKeywordNode(action));
            }

            return node;
        }

        /// <summary>
        /// Maps a referential action to its keyword. Callers skip NoAction, so the NO_ACTION
        /// default is reached only by values outside the four listed cases.
        /// </summary>
        private KeyWords GetAction(ReferencedColumnChangeActionType action)
        {
            switch (action)
            {
                case ReferencedColumnChangeActionType.Cascade: return KeyWords.CASCADE;
                case ReferencedColumnChangeActionType.Restrict: return KeyWords.RESTRICT;
                case ReferencedColumnChangeActionType.SetNull: return KeyWords.SET_NULL;
                case ReferencedColumnChangeActionType.SetDefault: return KeyWords.SET_DEFAULT;
                default: return KeyWords.NO_ACTION;
            }
        }
    }
}
