/*
 * Emits one special character node, with an optional argument, under a clause node whose type
 * defaults to SPECIAL_CHARACTER.
 */
using DatabaseObjects;
using Scripting.ParseTree;

namespace Scripting.Statements.Clauses;

public class SpecialCharacterBuilder<T> : ClauseBuilder<T> where T : INameable
{
    private readonly SpecialCharacterTypes m_Character;
    private readonly string m_OptionalArg;

    public SpecialCharacterBuilder(SpecialCharacterTypes character, NonTerminalType? parentNodeType = null,
        string optionalArg = "") : base(parentNodeType ?? NonTerminalType.SPECIAL_CHARACTER)
    {
        m_Character = character;
        // A null argument is stored as empty text, so the stored argument is never null.
        m_OptionalArg = optionalArg ?? "";
    }

    protected override Node BuildClause(T model) => NodeFactory.CreateSpecialCharacterNode(m_Character, m_OptionalArg);
}
