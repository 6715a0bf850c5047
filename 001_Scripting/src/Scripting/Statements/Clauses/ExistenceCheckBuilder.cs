/*
 * Emits the keywords IF NOT EXISTS under an EXISTENCE_CHECK clause node; the model is not
 * consulted, so the check appears whenever this builder runs.
 */
using System.Collections.Generic;
using DatabaseObjects;
using Scripting.ParseTree;

namespace Scripting.Statements.Clauses;

public class ExistenceCheckBuilder<T> : ClauseBuilder<T> where T : INameable
{
    public ExistenceCheckBuilder() : base(NonTerminalType.EXISTENCE_CHECK)
    {
    }

    protected override Node BuildClause(T model) =>
        NodeFactory.CreateKeywordNode(new List<KeyWords>
        {
            KeyWords.IF, KeyWords.NOT, KeyWords.EXISTS
        });
}
