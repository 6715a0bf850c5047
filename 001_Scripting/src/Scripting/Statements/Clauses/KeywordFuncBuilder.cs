/*
 * Emits one terminal holding the display name of whatever keyword the supplied function picks for
 * the model; that terminal is returned itself, not added under ClauseTypeNode.
 */
using System;
using Scripting.ParseTree;

namespace Scripting.Statements.Clauses;

public class KeywordFuncBuilder<T> : ClauseBuilder<T>
{
    private readonly Func<T, KeyWords> getKeyWord;

    public KeywordFuncBuilder(Func<T, KeyWords> getKeyWord) : base(NonTerminalType.KEYWORD)
    {
        this.getKeyWord = getKeyWord;
    }

    protected override Node BuildClause(T model)
    {
        return NodeFactory.CreateTerminal(getKeyWord(model).DisplayName);
    }
}
