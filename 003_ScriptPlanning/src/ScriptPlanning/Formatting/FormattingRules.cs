/*
 * Token-level formatting rules. Each static transform takes a sequence of string tokens and
 * returns a reshaped one. NewLine and NewLineIndent bind the newline and indent transforms to a
 * node type by wrapping them in DecoratorFormattingRule.
 */
using System.Runtime.CompilerServices;

namespace Scripting.Formatting
{
    public static class FormattingRules
    {
        static string Tab
        {
            get { return "    "; }
        }

        static string Space
        {
            get { return " "; }
        }

        static string SingleQuote
        {
            get { return "'"; }
        }

        public static IEnumerable<string> Ignore(IEnumerable<string> tokens)
        {
            return new List<string>();
        }

        public static IEnumerable<string> Default(IEnumerable<string> tokens)
        {
            return tokens;
        }

        public static IEnumerable<string> NewLine(IEnumerable<string> tokens)
        {
            var ret =
                new List<string>()
                {
                    Environment.NewLine
                };
            // Only exact single-space tokens are skipped after the newline, and a tab or empty
            // token stops the skip. For example [" ", " ", "x", " "] gives [newline, "x", " "].
            ret.AddRange(tokens.SkipWhile(t => t == Space));
            return ret;
        }

        /// <summary>
        /// The outer decorator holds NewLine and its inner decorator holds Indent; the inner one
        /// has no further rule.
        /// </summary>
        public static IFormattingRule NewLineIndent(NonTerminalType nodeType)
        {
            return
                new DecoratorFormattingRule(NewLine,
                    new DecoratorFormattingRule(Indent, null))
                {
                    NodeType = nodeType
                };
        }

        public static IFormattingRule NewLine(NonTerminalType nodeType)
        {
            return
                new DecoratorFormattingRule(NewLine, null)
                {
                    NodeType = nodeType
                };
        }

        /// <summary>
        /// Uses the same leading-space skip as NewLine, but the first token is a four-space tab
        /// instead of a newline.
        /// </summary>
        public static IEnumerable<string> Indent(IEnumerable<string> tokens)
        {
            var ret =
                new List<string>()
                {
                    Tab
                };
            ret.AddRange(tokens.SkipWhile(t => t == Space));
            return ret;
        }

        /// <summary>
        /// Leading blank tokens are kept, then every non-blank token follows in order, and blanks
        /// after the first word are dropped. For example [" ", "a", " ", "b"] gives [" ", "a",
        /// "b"].
        /// </summary>
        public static IEnumerable<string> Concat(IEnumerable<string> tokens)
        {
            var ret = new List<string>(tokens);
            var whitespace = ret.TakeWhile(String.IsNullOrWhiteSpace).ToList();
            var withoutWhitespace = ret.Where(c => !String.IsNullOrWhiteSpace(c)).ToList();
            ret.Clear();

            ret.AddRange(whitespace);
            ret.AddRange(withoutWhitespace);
            return ret;
        }

        /// <summary>
        /// Strips null or whitespace tokens from both ends and keeps the inner ones. The result is
        /// lazy, so it is computed from tokens each time it is enumerated.
        /// </summary>
        public static IEnumerable<string> Trim(IEnumerable<string> tokens)
        {
            var ret =
                tokens
                    .Reverse()
                    .SkipWhile(String.IsNullOrWhiteSpace)
                    .Reverse()
                    .SkipWhile(String.IsNullOrWhiteSpace);
            return ret;
        }

        /// <summary>
        /// Keeps leading blanks, then wraps all non-blank tokens in a single pair of quotes. For
        /// example [" ", "abc", " "] gives [" ", "'", "abc", "'"]. Note that tokens is enumerated
        /// twice.
        /// </summary>
        public static IEnumerable<string> Quote(IEnumerable<string> tokens)
        {
            var ret = new List<string>(tokens.TakeWhile(String.IsNullOrWhiteSpace).ToList()) { SingleQuote };
            ret.AddRange(tokens.Where(t => !String.IsNullOrWhiteSpace(t)));
            ret.Add(SingleQuote);
            return ret;
        }
        /// <summary>
        /// Joins the non-blank tokens with single spaces and lowercases both sides before
        /// comparing, so ["NOT", " ", "NULL"] matches "not null". On a match the tokens are
        /// dropped; otherwise they are returned unchanged.
        /// </summary>
        public static Func<IEnumerable<string>, IEnumerable<string>> IgnoreIfValue(string valueToIgnore)
        {
            return (tokens) =>
            {
                var value = string.Join(" ", tokens.Where(t => !string.IsNullOrWhiteSpace(t))).Trim().ToLower();
                if (value == valueToIgnore.Trim().ToLower())
                    return new List<string>();
                else
                    return tokens;
            };
        }
    }
}
