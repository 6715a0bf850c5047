/*
 * Defines the ALTER TABLE statement that drops foreign key constraints. It writes ALTER, TABLE and
 * the table's name, then the list built by DropForeignKeyConstraintsBuilder, then the statement
 * terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class DropForeignKeyConstraintStatement : Statement<DropForeignKeyConstraintsDifference>
    {
        public DropForeignKeyConstraintStatement() : base(new ClauseBuilder<DropForeignKeyConstraintsDifference>[]
        {
            new KeywordBuilder<DropForeignKeyConstraintsDifference>(KeyWords.ALTER),
            new KeywordBuilder<DropForeignKeyConstraintsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<DropForeignKeyConstraintsDifference>(),
            new DropForeignKeyConstraintsBuilder(),
            new StatementTerminatorBuilder<DropForeignKeyConstraintsDifference>()
        })
        { }
    }
}
