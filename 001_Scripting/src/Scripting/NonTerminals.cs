using System.Collections.Generic;

namespace Scripting
{
    /// <summary>
    /// The text of operator and special character terminals. Special characters are format strings: {0} is the optional argument (the dollar quote's tag).
    /// </summary>
    public static class NonTerminals
    {
        public static readonly IReadOnlyDictionary<OperatorTypes, string> Operators = new Dictionary<OperatorTypes, string>
        {
            { OperatorTypes.EQUALS, "=" }
        };

        public static readonly IReadOnlyDictionary<SpecialCharacterTypes, string> SpecialCharacters = new Dictionary<SpecialCharacterTypes, string>
        {
            { SpecialCharacterTypes.COMMA, "," },
            { SpecialCharacterTypes.DOT, "." },
            { SpecialCharacterTypes.SEMI_COLON, ";" },
            { SpecialCharacterTypes.OPEN_PARENTHESIS, "(" },
            { SpecialCharacterTypes.CLOSE_PARENTHESIS, ")" },
            { SpecialCharacterTypes.OPEN_SQUARE_BRACKETS, "[" },
            { SpecialCharacterTypes.CLOSE_SQUARE_BRACKETS, "]" },
            { SpecialCharacterTypes.DOLLAR_QUOTE, "${0}$" }
        };
    }
}
