/*
 * Tests whether a name appears in text, either as a call or as a whole word, and keeps one Regex
 * per name in thread-safe caches. A call is the name, optional whitespace, then an opening
 * parenthesis, matched case-insensitively; a whole word is matched case-sensitively.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace ScriptPlanning {
    internal static class DependencyRegexCache {

        private static readonly ConcurrentDictionary<string, Regex> s_FunctionCall =
            new ConcurrentDictionary<string, Regex>();
        private static readonly ConcurrentDictionary<string, Regex> s_WholeWord =
            new ConcurrentDictionary<string, Regex>();

        public static bool FunctionCallMatch(string text, string name) {
            var rx = s_FunctionCall.GetOrAdd(
                name,
                n => new Regex(
                    @"(?<![A-Za-z0-9_])" + Regex.Escape(n) + @"\s*\(",
                    RegexOptions.IgnoreCase
                )
            );
            return rx.IsMatch(text);
        }

        public static bool WholeWordMatch(string text, string name) {
            var rx = s_WholeWord.GetOrAdd(
                name,
                n => new Regex(
                    "(^|[^A-Za-z0-9_])" + Regex.Escape(n) + "($|[^A-Za-z0-9_])"
                )
            );
            return rx.IsMatch(text);
        }
    }
}
