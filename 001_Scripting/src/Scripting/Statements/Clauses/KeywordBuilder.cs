/*
 * Emits a single keyword terminal under a KEYWORD clause node, optionally gated by a predicate on
 * the model.
 */
using System;
using Scripting.ParseTree;
using Utils;

namespace Scripting.Statements.Clauses;

public class KeywordBuilder<T> : ClauseBuilder<T>
{
    private readonly KeyWords m_Keyword;
    private readonly Func<T, bool>? m_IncludeCheck;

    public KeywordBuilder(KeyWords keyword, Func<T, bool>? includeKeyword = null) : base(NonTerminalType.KEYWORD)
    {
        m_Keyword = keyword;
        m_IncludeCheck = includeKeyword;
    }

    protected override Node BuildClause(T model)
    {
        // Without a predicate the keyword is always written; a predicate that returns false leaves
        // only the empty clause node.
        return m_IncludeCheck is not null && !m_IncludeCheck(model)
            ? ClauseTypeNode!
            : NodeFactory.CreateTerminal(m_Keyword.DisplayName);
    }
}
