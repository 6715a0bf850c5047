/*
 * Defines the CREATE TYPE statement for a range type as a fixed sequence: the header and name, AS
 * RANGE, and the range options inside explicit parentheses, then the terminator.
 */
using DatabaseObjects;

using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class CreateRangeStatement : Statement<IRange>
    {
        /// <summary>
        /// The parentheses come from separate builders, so RangeOptionsClause only has to emit the
        /// comma-separated option items.
        /// </summary>
        public CreateRangeStatement(ScriptingOptions scriptingOptions) : base(
            new KeywordBuilder<IRange>(KeyWords.CREATE),
            new KeywordBuilder<IRange>(KeyWords.TYPE),
            new NameableIdentifierBuilder<IRange>(),
            new KeywordBuilder<IRange>(KeyWords.AS),
            new KeywordBuilder<IRange>(KeyWords.RANGE),
            new SpecialCharacterBuilder<IRange>(SpecialCharacterTypes.OPEN_PARENTHESIS),
            new RangeOptionsClause(),
            new SpecialCharacterBuilder<IRange>(SpecialCharacterTypes.CLOSE_PARENTHESIS),
            new StatementTerminatorBuilder<IRange>()
        )        { }

    }
}
