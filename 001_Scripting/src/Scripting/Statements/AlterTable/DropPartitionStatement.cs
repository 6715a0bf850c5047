/*
 * Declares the statement that drops a partition, written as a plain DROP TABLE on the partition's
 * name.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

public class DropPartitionStatement : Statement<IPartition>
{
    public DropPartitionStatement()
        : base(
            new KeywordBuilder<IPartition>(KeyWords.DROP),
            new KeywordBuilder<IPartition>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IPartition>(),
            new StatementTerminatorBuilder<IPartition>())
    {
    }
}
