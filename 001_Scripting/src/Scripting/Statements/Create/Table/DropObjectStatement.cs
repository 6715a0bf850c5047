/*
 * A generic DROP keyword name; statement for any nameable object. The caller picks the object-type
 * keyword, as the drop builders here do with TYPE, INDEX and TABLE.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class DropObjectStatement<T> : Statement<T> where T: INameable
    {
        public DropObjectStatement(KeyWords objectTypeKeyword) : base(
            new KeywordBuilder<T>(KeyWords.DROP),
            new KeywordBuilder<T>(objectTypeKeyword),
            new NameableIdentifierBuilder<T>(),
            new StatementTerminatorBuilder<T>()
            ) {
        }
    }
}
