/*
 * Declares the ALTER TYPE ... ADD VALUE statement that appends one value to an enum type.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

public class AddEnumValueStatement : Statement<AddEnumValueDifference>
{
    /// <summary>
    /// The new value goes through StringConstantNodeBuilder, so it is written as a string literal,
    /// which is the form ADD VALUE takes, not as an identifier.
    /// </summary>
    public AddEnumValueStatement()
        : base(
            new KeywordBuilder<AddEnumValueDifference>(KeyWords.ALTER),
            new KeywordBuilder<AddEnumValueDifference>(KeyWords.TYPE),
            new NameableIdentifierBuilder<AddEnumValueDifference>(),
            new KeywordBuilder<AddEnumValueDifference>(KeyWords.ADD),
            new KeywordBuilder<AddEnumValueDifference>(KeyWords.VALUE),
            new StringConstantNodeBuilder<AddEnumValueDifference>(e => e.EnumValueToAdd),
            new StatementTerminatorBuilder<AddEnumValueDifference>())
    {
    }
}
