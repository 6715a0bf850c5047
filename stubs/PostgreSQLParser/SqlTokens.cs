// Stand-in for the PostgreSQLParser library (this source does not hold it, no served package provides it):
// a small tokenizer that splits .sql text into statements of tokens. See SqlSchemaLoader.cs.
using System.Text;

namespace PostgreSQLParser
{
    internal enum SqlTokenKind { Word, QuotedIdentifier, String, Number, Symbol }

    internal class SqlToken
    {
        public SqlTokenKind Kind { get; set; }
        // Words are folded to lower case, quoted identifiers and strings are unquoted.
        public string Value { get; set; }
        public int Start { get; set; }
        public int End { get; set; }

        public bool IsWord(string word) => Kind == SqlTokenKind.Word && Value == word;
        public bool IsSymbol(string symbol) => Kind == SqlTokenKind.Symbol && Value == symbol;
        public bool IsName => Kind == SqlTokenKind.Word || Kind == SqlTokenKind.QuotedIdentifier;
    }

    internal class SqlStatement
    {
        public string Source { get; set; }
        public List<SqlToken> Tokens { get; } = new List<SqlToken>();

        public string Text(int from, int to) =>
            from > to || from >= Tokens.Count ? string.Empty : Source.Substring(Tokens[from].Start, Tokens[to].End - Tokens[from].Start);
    }

    internal static class SqlTokenizer
    {
        public static List<SqlStatement> Split(string sql)
        {
            var statements = new List<SqlStatement>();
            var current = new SqlStatement { Source = sql };
            int atomicDepth = 0;
            foreach (var token in Tokenize(sql))
            {
                if (token.IsSymbol(";") && atomicDepth == 0)
                {
                    if (current.Tokens.Count > 0)
                    {
                        statements.Add(current);
                    }
                    current = new SqlStatement { Source = sql };
                    continue;
                }
                // SQL-standard function bodies (BEGIN ATOMIC ... END) hold semicolons of their own.
                if (token.IsWord("atomic") && current.Tokens.Count > 0 && current.Tokens[^1].IsWord("begin"))
                {
                    atomicDepth++;
                }
                else if (atomicDepth > 0 && token.IsWord("case"))
                {
                    atomicDepth++;
                }
                else if (atomicDepth > 0 && token.IsWord("end"))
                {
                    atomicDepth--;
                }
                current.Tokens.Add(token);
            }
            if (current.Tokens.Count > 0)
            {
                statements.Add(current);
            }
            return statements;
        }

        private static IEnumerable<SqlToken> Tokenize(string s)
        {
            int i = 0;
            bool lineStart = true;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '\n')
                {
                    lineStart = true;
                    i++;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                // psql meta-commands (\connect, \restrict ...) take a whole line.
                if (c == '\\' && lineStart)
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    continue;
                }
                lineStart = false;
                int start = i;
                if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (s[i] == '/' && i + 1 < s.Length && s[i + 1] == '*') { depth++; i += 2; }
                        else if (s[i] == '*' && i + 1 < s.Length && s[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (i < s.Length && depth > 0);
                    continue;
                }
                if (c == '\'' || ((c == 'E' || c == 'e') && i + 1 < s.Length && s[i + 1] == '\''))
                {
                    bool escapes = c != '\'';
                    if (escapes) i++;
                    var value = new StringBuilder();
                    i++;
                    while (i < s.Length)
                    {
                        if (escapes && s[i] == '\\' && i + 1 < s.Length)
                        {
                            char e = s[i + 1];
                            value.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e);
                            i += 2;
                        }
                        else if (s[i] == '\'')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '\'') { value.Append('\''); i += 2; }
                            else { i++; break; }
                        }
                        else value.Append(s[i++]);
                    }
                    yield return new SqlToken { Kind = SqlTokenKind.String, Value = value.ToString(), Start = start, End = i };
                    continue;
                }
                if (c == '"')
                {
                    var value = new StringBuilder();
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '"')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '"') { value.Append('"'); i += 2; }
                            else { i++; break; }
                        }
                        else value.Append(s[i++]);
                    }
                    yield return new SqlToken { Kind = SqlTokenKind.QuotedIdentifier, Value = value.ToString(), Start = start, End = i };
                    continue;
                }
                if (c == '$')
                {
                    int close = s.IndexOf('$', i + 1);
                    string tag = close > i ? s.Substring(i, close - i + 1) : null;
                    if (tag != null && tag.Skip(1).Take(tag.Length - 2).All(ch => char.IsLetterOrDigit(ch) || ch == '_') && !char.IsDigit(tag.Length > 2 ? tag[1] : 'a'))
                    {
                        int bodyStart = close + 1;
                        int end = s.IndexOf(tag, bodyStart, StringComparison.Ordinal);
                        if (end < 0) end = s.Length;
                        i = Math.Min(s.Length, end + tag.Length);
                        yield return new SqlToken { Kind = SqlTokenKind.String, Value = s.Substring(bodyStart, end - bodyStart), Start = start, End = i };
                        continue;
                    }
                }
                if (char.IsLetter(c) || c == '_')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$')) i++;
                    yield return new SqlToken { Kind = SqlTokenKind.Word, Value = s.Substring(start, i - start).ToLowerInvariant(), Start = start, End = i };
                    continue;
                }
                if (char.IsDigit(c))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    yield return new SqlToken { Kind = SqlTokenKind.Number, Value = s.Substring(start, i - start), Start = start, End = i };
                    continue;
                }
                if (c == ':' && i + 1 < s.Length && s[i + 1] == ':')
                {
                    i += 2;
                    yield return new SqlToken { Kind = SqlTokenKind.Symbol, Value = "::", Start = start, End = i };
                    continue;
                }
                i++;
                yield return new SqlToken { Kind = SqlTokenKind.Symbol, Value = c.ToString(), Start = start, End = i };
            }
        }
    }
}
