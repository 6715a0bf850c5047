/*
 * Declares CREATE TABLE name PARTITION OF for an IPartition. PartitionValuesBuilder supplies the
 * parent table and the partition expression that follow OF.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

public class CreatePartitionStatement : Statement<IPartition>
{
    public CreatePartitionStatement()
        : base(
            new KeywordBuilder<IPartition>(KeyWords.CREATE),
            new KeywordBuilder<IPartition>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IPartition>(),
            new KeywordBuilder<IPartition>(KeyWords.PARTITION),
            new KeywordBuilder<IPartition>(KeyWords.OF),
            new PartitionValuesBuilder(),
            new StatementTerminatorBuilder<IPartition>())
    {
    }
}
