/*
 * Lists the special character kinds, and NonTerminals.SpecialCharacters gives the text for each
 * member.
 */
namespace Scripting
{
    public enum SpecialCharacterTypes
    {
        COMMA,
        DOT,
        SEMI_COLON,
        OPEN_PARENTHESIS,
        CLOSE_PARENTHESIS,
        OPEN_SQUARE_BRACKETS,
        CLOSE_SQUARE_BRACKETS,
        DOLLAR_QUOTE
    }
}
