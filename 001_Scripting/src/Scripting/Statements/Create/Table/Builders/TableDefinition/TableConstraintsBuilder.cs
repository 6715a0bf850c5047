/*
 * Emits all table-level constraints after the column list, in this order: primary key, check
 * constraints by name, unique constraints by name, then foreign keys by name. Foreign keys are
 * emitted only when a foreign key builder was supplied. Commas are placed so that each constraint
 * is separated from the one before it, and the first constraint is separated from the columns.
 */
using System.Linq;
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class TableConstraintsBuilder : ClauseBuilder<ITable>
    {
        private readonly CheckConstraintBuilder m_CheckConstraintBuilder;
        private readonly UniqueConstraintBuilder m_UniqueConstraintBuilder;
        private readonly PrimaryKeyConstraintBuilder m_PrimaryKeyConstraintBuilder;
        /// <summary>
        /// This field is optional. When it is null, foreign keys are ignored both in the emptiness
        /// test and in the output.
        /// </summary>
        private readonly ForeignKeyConstraintBuilder m_ForeignKeyConstraintBuilder;

        public TableConstraintsBuilder(CheckConstraintBuilder checkConstraintBuilder,
                                       UniqueConstraintBuilder uniqueConstraintBuilder,
                                       PrimaryKeyConstraintBuilder primaryKeyConstraintBuilder,
                                       ForeignKeyConstraintBuilder foreignKeyConstraintBuilder = null) :
            base(NonTerminalType.TABLE_CONSTRAINTS)
        {
            m_CheckConstraintBuilder = checkConstraintBuilder;
            m_UniqueConstraintBuilder = uniqueConstraintBuilder;
            m_PrimaryKeyConstraintBuilder = primaryKeyConstraintBuilder;
            m_ForeignKeyConstraintBuilder = foreignKeyConstraintBuilder;
        }
        protected override Node BuildClause(ITable table)
        {
            var node = ClauseTypeNode;

            // If no kind of constraint applies, the clause node is returned with no children and
            // no leading comma.
            if (table.CheckConstraints.Count > 0 || table.UniqueConstraints.Count > 0 ||
                (m_ForeignKeyConstraintBuilder != null && table.ForeignKeyConstraints.Count > 0) ||
                table.PrimaryKeyConstraint != null)
            {
                // The leading comma separates the constraints from the column list. It is based on
                // the table's column count, not on the scriptable columns that ColumnsBuilder
                // keeps.
                if (table.Columns.Count > 0)
                    node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                if (table.PrimaryKeyConstraint != null)
                    node.AddChild(m_PrimaryKeyConstraintBuilder.Build(table.PrimaryKeyConstraint));

                // Sorting by name keeps the output order stable, whatever order the table stores
                // its constraints in.
                var checkConstraints = table.CheckConstraints.OrderBy(c => c.Name).ToList();

                for (int i = 0; i < checkConstraints.Count; i++)
                {
                    // The first check constraint needs a comma only when a primary key was written
                    // before it. A primary key and checks ck_a and ck_b give PK , ck_a , ck_b.
                    if (i > 0 || (i == 0 && table.PrimaryKeyConstraint != null))
                        node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                    node.AddChild(m_CheckConstraintBuilder.Build(checkConstraints[i]));
                }

                var uniqueConstraints = table.UniqueConstraints.OrderBy(c => c.Name).ToList();

                for (int i = 0; i < uniqueConstraints.Count; i++)
                {
                    // The first unique constraint needs a comma if any check constraint or a
                    // primary key came before it.
                    if (i > 0 || (i == 0 && (table.CheckConstraints.Count > 0 || table.PrimaryKeyConstraint != null)))
                        node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                    node.AddChild(m_UniqueConstraintBuilder.Build(uniqueConstraints[i]));
                }

                if (m_ForeignKeyConstraintBuilder != null)
                {
                    var foreignKeyConstraints = table.ForeignKeyConstraints.OrderBy(c => c.Name).ToList();

                    for (int i = 0; i < foreignKeyConstraints.Count; i++)
                    {
                        // The first foreign key needs a comma if any unique constraint, check
                        // constraint or primary key came before it.
                        if (i > 0 || (i == 0 && (table.UniqueConstraints.Count > 0 || table.CheckConstraints.Count > 0 ||
                                                 table.PrimaryKeyConstraint != null)))
                            node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                        node.AddChild(m_ForeignKeyConstraintBuilder.Build(foreignKeyConstraints[i]));
                    }
                }
            }

            return node;
        }
    }
}
