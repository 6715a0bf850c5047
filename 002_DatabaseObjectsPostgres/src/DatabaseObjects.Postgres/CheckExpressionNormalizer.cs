using System.Linq;
using System.Text.RegularExpressions;

namespace DatabaseObjects.Postgres
{
    /// <summary>
    /// Normalizes PostgreSQL check constraint expressions for comparison.
    /// </summary>
    public static class CheckExpressionNormalizer
    {
        /// <summary>
        /// Normalizes whitespace in function body for comparison.
        /// Collapses multiple blank lines to single blank lines and trims outer whitespace.
        /// </summary>
        public static string NormalizeFunctionBody(string body)
        {
            // Null and empty both come back as an empty string, so the result is never null.
            if (string.IsNullOrEmpty(body))
            {
                return body ?? string.Empty;
            }

            // Normalize line endings to \n
            body = body.Replace("\r\n", "\n").Replace("\r", "\n");
            
            // Collapse two or more consecutive lines that contain only whitespace into one blank line
            // This pattern matches: newline followed by (whitespace-only line + newline) repeated
            body = Regex.Replace(body, @"\n[ \t]*\n([ \t]*\n)*", "\n");
            
            // Example: "a\r\n  \r\n\r\nb " ends as "a\nb". The whole blank run becomes one line
            // break, while a single line break between two text lines is untouched.
            return body.Trim();
        }

        /// <summary>
        /// Normalizes SQL view query for comparison.
        /// </summary>
        public static string NormalizeViewQuery(string query)
        {
            // Null and empty return an empty string. Every later step assumes a non-null,
            // non-empty query.
            if (string.IsNullOrEmpty(query))
            {
                return query ?? string.Empty;
            }

            // Whitespace collapses first so the literal Replace calls below, and the single-space
            // markers searched later (" from (", " order by "), see exactly one space. "inner
            // join" with two spaces would otherwise not match.
            query = NormalizeWhitespace(query);
            query = LowercaseIdentifiers(query);     // must run before NormalizeJoinKeywords, which relies on lowercase keywords
            query = NormalizeJoinKeywords(query);
            // These Replace calls are ordinal and case-sensitive, so they depend on the
            // lowercasing above. "character varying" is the long spelling of varchar.
            query = query.Replace("character varying", "varchar");
            // decimal and numeric are the same type in PostgreSQL. Matching "decimal(" only
            // rewrites the spelling that carries a precision.
            query = query.Replace("decimal(", "numeric(");
            query = query.Replace("::varchar::text", "::varchar");
            // != and <> are the same operator in PostgreSQL, so both map to one spelling.
            query = query.Replace("!=", "<>");
            // Drops ::text after a bare or one-dot-qualified name or number, e.g. "t.name :: text"
            // becomes "t.name". The character class is lowercase-only, so this again relies on
            // LowercaseIdentifiers having run.
            query = Regex.Replace(query,
                @"\b([a-z0-9_]+(\.[a-z0-9_]+)?)\s*::\s*text\b", "$1");
            // Strip explicit ::text casts after single-quoted string literals.
            // Both refer to the same text value, so strip the cast for comparison purposes.
            query = Regex.Replace(query, @"'((?:[^']|'')*)'\s*::\s*text\b", "'$1'");
            // This runs after lowercasing, so "PUBLIC.Orders" has already become "public.orders"
            // and is reduced to "orders".
            query = StripPublicSchemaQualification(query);

            // Strip unnecessary parentheses around type casts: ((expr))::type → expr::type
            // and ('value')::type → 'value'::type
            string prevQuery;
            // One StripCastParens pass copies the unwrapped operand without rescanning it.
            // "((a))::int" therefore needs two passes: first "(a)::int", then "a::int".
            do
            {
                prevQuery = query;
                query = StripCastParens(query);
            }
            while (query != prevQuery);

            // Distribute type casts over ARRAY[values]::type[] so that
            // ARRAY['a','b']::text[] becomes ARRAY['a'::text, 'b'::text]
            query = DistributeArrayCasts(query);

            // Iterate to a fixed point: once one pass has stripped a redundant
            // paren, another pass may find a pattern it couldn't see before.
            do
            {
                prevQuery = query;
                query = StripFromOuterJoinParen(query);
                query = StripOnDoubleParens(query);
                // The marker is " where (" with a space before the paren, so only a WHERE body
                // that starts with '(' is considered.
                query = StripOuterClauseParen(query, "where");
                // WHERE and ON bodies get the same AND/OR re-rendering. "on (a = b) and (c or d)"
                // and "on a = b and (c or d)" both end as "a = b and (c or d)".
                query = NormalizeClauseExpressions(query, "where");
                query = NormalizeClauseExpressions(query, "on");
                query = StripOrderByExprParens(query);
                query = StripXpathCasts(query);
            }
            while (query != prevQuery);

            // Strip single-table alias prefixes from qualified column names ("v.col" → "col")
            query = StripSingleTableAliasPrefix(query);

            return query.Trim();
        }

        // ── Post-processing helpers ─────────────────────────────────────────

        private static string StripXpathCasts(string text)
        {
            // Strip ::text / ::text[] casts from string-literal arguments of xpath().
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                // This is an ordinal search, and the query is already lowercase by the time this
                // runs, so "XPATH(" has become "xpath(".
                int idx = text.IndexOf("xpath(", i, System.StringComparison.Ordinal);
                if (idx < 0)
                {
                    sb.Append(text.Substring(i));
                    break;
                }
                // Copy everything up to and including "xpath(". i then points just past the '(' (6
                // is the length of "xpath(").
                sb.Append(text, i, idx + 6 - i);
                i = idx + 6;

                // i - 1 is the '(' of "xpath(", which FindMatchingCloseParen needs as its starting
                // position.
                int closeParen = FindMatchingCloseParen(text, i - 1);
                // An unbalanced "xpath(" leaves the rest of the text as it is.
                if (closeParen < 0)
                {
                    sb.Append(text.Substring(i));
                    break;
                }

                // Rebuild the args, stripping the casts from string-literal ones.
                var args = SplitOnTopLevel(text.Substring(i, closeParen - i), ",");
                var rebuilt = new System.Collections.Generic.List<string>();
                for (int ai = 0; ai < args.Count; ai++)
                {
                    // Only arguments that start with a quote are touched. Example:
                    // xpath('/a/b'::text, doc) becomes xpath('/a/b', doc).
                    string a = args[ai].Trim();
                    if (a.StartsWith("'"))
                    {
                        if (a.EndsWith("'::text"))
                        {
                            rebuilt.Add(a.Substring(0, a.Length - "::text".Length));
                        }
                        else if (a.EndsWith("'::text[]"))
                        {
                            rebuilt.Add(a.Substring(0, a.Length - "::text[]".Length));
                        }
                        else if (a.EndsWith("'[]"))
                        {
                            // The literal ::text regex in NormalizeViewQuery turns 'x'::text[]
                            // into 'x'[], because \b matches before '['. This branch removes that
                            // leftover [].
                            rebuilt.Add(a.Substring(0, a.Length - "[]".Length));
                        }
                        else
                        {
                            rebuilt.Add(a);
                        }
                    }
                    else
                    {
                        rebuilt.Add(a);
                    }
                }

                // Arguments are re-joined with ", " whatever their original spacing. A second pass
                // therefore yields the same text, and the fixed-point loop can stop.
                sb.Append(string.Join(", ", rebuilt));
                sb.Append(')');
                // closeParen + 1 lands past the emitted ')'. Leaving text[closeParen] in place
                // would emit a second ')' on the next loop iteration.
                i = closeParen + 1;
            }
            return sb.ToString();
        }

        // Strip a leading "public." only when it appears immediately before an identifier token.
        // Never crosses a string-literal or quoted-identifier boundary.
        // Public is the default schema; redundant qualification is harmless.
        private static string StripPublicSchemaQualification(string text)
        {
            // This is an ordinal Contains, so only lowercase "public." triggers the scan.
            if (!text.Contains("public."))
                return text;
            var sb     = new System.Text.StringBuilder(text.Length);
            int i      = 0;
            while (i < text.Length)
            {
                // The literal and quoted-identifier copies below work as in NormalizeWhitespace.
                // An unterminated quote copies the rest of the text.
                if (text[i] == '\'')
                {
                    // Copy a single-quoted string literal, including ''-escaped single quotes.
                    sb.Append(text[i++]);
                    while (i < text.Length)
                    {
                        sb.Append(text[i]);
                        if (text[i] == '\'')
                        {
                            i++;
                            if (i >= text.Length || text[i] != '\'') break;
                            sb.Append(text[i++]);
                        }
                        else i++;
                    }
                }
                else if (text[i] == '"')
                {
                    // Copy a double-quoted identifier unchanged.
                    sb.Append(text[i++]);
                    while (i < text.Length && text[i] != '"')
                        sb.Append(text[i++]);
                    if (i < text.Length) sb.Append(text[i++]);
                }
                else
                {
                    // A letter or '_' must follow the dot. "public.orders" becomes "orders", but
                    // "public."Orders"" and a "public." at the very end keep the qualifier.
                    if (i + 7 <= text.Length && string.Compare(text, i, "public.", 0, 7, System.StringComparison.Ordinal) == 0
                        && i + 7 < text.Length && (char.IsLetter(text[i + 7]) || text[i + 7] == '_'))
                    {
                        i += 7;   // skip "public." — strip the qualifier
                    }
                    else
                    {
                        sb.Append(text[i++]);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Collapses internal whitespace to single spaces, but only outside string literals and
        /// double-quoted identifiers. Spaces inside single-quoted literals are semantically
        /// meaningful (e.g., in LIKE patterns) and must be preserved; PostgreSQL treats double
        /// quotes as part of the identifier, so collapsing there could alter an identifier.
        /// </summary>
        private static string NormalizeWhitespace(string text)
        {
            // Null passes through as null here; NormalizeViewQuery has already mapped null to
            // empty.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length);
            int i = 0;

            while (i < text.Length)
            {
                if (text[i] == '\'')
                {
                    // Copy single-quoted string literal, including '' escaped quotes
                    sb.Append(text[i++]);
                    while (i < text.Length)
                    {
                        sb.Append(text[i]);
                        if (text[i] == '\'')
                        {
                            i++;
                            // A quote followed by another quote is the '' escape and stays inside
                            // the literal. Any other next character ends the literal.
                            if (i >= text.Length || text[i] != '\'')
                            {
                                break;
                            }

                            sb.Append(text[i++]);
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
                else if (text[i] == '"')
                {
                    // Copy double-quoted identifier literally
                    sb.Append(text[i++]);
                    while (i < text.Length && text[i] != '"')
                    {
                        sb.Append(text[i++]);
                    }

                    if (i < text.Length)
                    {
                        sb.Append(text[i++]); // closing "
                    }
                }
                else if (char.IsWhiteSpace(text[i]))
                {
                    // A whole run of spaces, tabs and newlines becomes one space, e.g. "a \n\t b"
                    // becomes "a b". A leading or trailing run leaves one space, which the
                    // caller's Trim removes.
                    while (i < text.Length && char.IsWhiteSpace(text[i])) { i++; }
                    sb.Append(' ');
                }
                else
                {
                    sb.Append(text[i++]);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Normalizes the "inner join" keyword to just "join" for case-insensitive matching.
        /// Converts OUTER/INNER join variants to comparable forms. Assumes its operand has
        /// already been lowercased (see NormalizeViewQuery's call order).
        /// </summary>
        private static string NormalizeJoinKeywords(string text)
        {
            // These are plain ordinal Replace calls, so they need the single spaces produced by
            // NormalizeWhitespace as well as lowercase input.
            text = text.Replace("inner join", "join");
            text = text.Replace("left outer join", "left join");
            text = text.Replace("right outer join", "right join");
            text = text.Replace("full outer join", "full join");
            return text;
        }

        /// <summary>
        /// Normalizes an expression recovered from a live PostgreSQL catalog so that it compares
        /// equal to the corresponding rendering from the other side.
        ///
        /// Structural: outer-paren stripping and an AND-over-OR precedence re-render — a top-level
        /// OR under an AND gets wrapped in parens; OR under OR never needs it since OR is associative.
        ///
        /// Value-level: unwraps quoted negative numeric literals with a numeric cast, strips
        /// temporal casts from string literals, and lowercases unquoted identifiers.
        /// Null input passes through as null.
        /// </summary>
        public static string NormalizeLiveExpression(string expr)
        {
            if (expr == null)
            {
                return null;
            }
            // Paren and AND/OR structure is handled first. Example: "(a = 1 AND (b = 2 OR c = 3))"
            // comes out as "a = 1 AND (b = 2 OR c = 3)".
            expr = NormalizeParens(expr);
            // '-5'::integer becomes -5 and '-1.25'::numeric becomes -1.25. Positive quoted numbers
            // and other cast types are left alone.
            expr = NegativeNumberPattern.Replace(expr, "$1");
            // '2025-01-01'::date becomes '2025-01-01'. "::timestamptz" is not matched, because
            // (?!\w) rejects the "tz" that follows.
            expr = TemporalCastPattern.Replace(expr, "'$1'");
            // Lowercasing last also lowercases the " AND " and " OR " joiners emitted above.
            // Literals and double-quoted names keep their case.
            return LowercaseIdentifiers(expr);
        }

        /// <summary>
        /// Leaf-text canonicalization shared between side rendering and live-expression
        /// normalization. Ensures the same literal / cast / type keyword appears regardless
        /// of which source produced the text.
        /// </summary>
        public static string NormalizeLeafText(string text)
        {
            // Null and empty are returned unchanged, so null stays null.
            if (string.IsNullOrEmpty(text)) { return text; }

            // INTERVAL 'val' → 'val'::interval
            text = IntervalPattern.Replace(text,
                m => $"'{m.Groups[1].Value}'::interval");

            // '2025-12-19 14:30:00'::timestamp etc → '2025-12-19 14:30:00'
            // Strip to the bare literal so both sides compare equal.
            text = TemporalCastPattern.Replace(text, "'$1'");

            // Strip cast parens: ((expr))::type → expr::type and ('value')::type → 'value'::type
            string prev;
            // This is the same fixed-point loop as in NormalizeViewQuery, because each pass
            // unwraps only one paren layer per cast.
            do
            {
                prev = text;
                text = StripCastParens(text);
            } while (text != prev);

            // Distribute type casts over ARRAY[values]::type[] so
            // ARRAY['a','b']::text[] becomes ARRAY['a'::text, 'b'::text]
            text = DistributeArrayCasts(text);

            return text;
        }

        /// <summary>
        /// Removes redundant parentheses: ((expr))::type → expr::type and ('value')::type → 'value'::type
        /// Only strips parens adjacent to :: cast operators to ensure type system equivalence.
        /// </summary>
        public static string StripCastParens(string text)
        {
            // Precondition: text is non-null. There is no null check here.
            System.Text.StringBuilder result = new System.Text.StringBuilder(text.Length);
            int i = 0;

            while (i < text.Length)
            {
                if (text[i] == '\'')
                {
                    // Copy single-quoted string literal unchanged to avoid mangling
                    // string values like (ProductID = '(42)'::varchar or '(18-24)'::varchar
                    result.Append(text[i++]);
                    while (i < text.Length)
                    {
                        result.Append(text[i]);
                        if (text[i] == '\'')
                        {
                            i++;
                            if (i >= text.Length || text[i] != '\'') break;
                            result.Append(text[i++]);
                        }
                        else { i++; }
                    }
                }
                else if (text[i] == '(')
                {
                    // A '(' right after an identifier character opens a call or argument list, as
                    // in lower(x)::text, and is kept.
                    bool prevIsFunctionName = i > 0 && (char.IsLetterOrDigit(text[i - 1]) || text[i - 1] == '_');
                    int closeParen = FindMatchingCloseParen(text, i);
                    // closeParen + 2 < text.Length requires at least one character after the "::".
                    // A "(x)::" at the very end is left intact.
                    if (!prevIsFunctionName && closeParen > i && closeParen + 2 < text.Length && text[closeParen + 1] == ':' && text[closeParen + 2] == ':')
                    {
                        // Drop the paren pair around the cast operand.
                        result.Append(text, i + 1, closeParen - i - 1);
                        result.Append("::");
                        // This skips past the "::". The unwrapped operand is not rescanned, which
                        // is why callers loop.
                        i = closeParen + 3;
                    }
                    else
                    {
                        result.Append(text[i++]);
                    }
                }
                else
                {
                    result.Append(text[i++]);
                }
            }

            return result.ToString();
        }
        

        /// <summary>
        /// Lowercases unquoted SQL identifiers while preserving string literals and quoted identifiers.
        /// </summary>
        public static string LowercaseIdentifiers(string text)
        {
            // Null and empty pass through unchanged.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length);
            int i = 0;

            while (i < text.Length)
            {
                // Preserve single-quoted string literal ''-escaped form
                if (text[i] == '\'')
                {
                    sb.Append(text[i++]);
                    while (i < text.Length)
                    {
                        sb.Append(text[i]);
                        if (text[i] == '\'')
                        {
                            i++;
                            if (i >= text.Length || text[i] != '\'') { break; }
                            sb.Append(text[i++]);
                        }
                        else { i++; }
                    }
                }
                // Preserve double-quoted identifier literally
                else if (text[i] == '"')
                {
                    sb.Append(text[i++]);
                    while (i < text.Length && text[i] != '"') { sb.Append(text[i++]); }
                    if (i < text.Length) { sb.Append(text[i++]); }
                }
                // Lowercase unquoted identifier
                else if (char.IsLetter(text[i]) || text[i] == '_')
                {
                    int idStart = i;
                    // Keywords have identifier shape and are lowercased too, e.g. "SELECT Name"
                    // becomes "select name".
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) { i++; }
                    for (int j = idStart; j < i; j++) { sb.Append(char.ToLowerInvariant(text[j])); }
                }
                else
                {
                    sb.Append(text[i++]);
                }
            }

            return sb.ToString();
        }

        // ── Private normalizer helpers ───────────────────────────────────────

        private static string NormalizeParens(string expr)
        {
            expr = StripOuterParens(expr);
            return NormalizeAtOrLevel(expr);
        }

        /// <summary>
        /// Handles the OR level: splits on OR (case-insensitive) at top level,
        /// normalizes each disjunct at the AND level, then strips outer parens.
        /// </summary>
        private static string NormalizeAtOrLevel(string expr)
        {
            // The split is case-insensitive, so " or " also splits here. The rejoin always uses
            // uppercase " OR ".
            var disjuncts = SplitOnTopLevel(expr, " OR ");
            if (disjuncts.Count > 1)
            {
                // Each disjunct gets normalized at the AND level then has its outer
                // parens stripped (they're redundant in an OR context).
                var normalized = new System.Collections.Generic.List<string>(disjuncts.Count);
                foreach (string d in disjuncts)
                {
                    normalized.Add(StripOuterParens(NormalizeAtAndLevel(d)));
                }
                return string.Join(" OR ", normalized);
            }
            // No top-level OR - try AND level
            return NormalizeAtAndLevel(expr);
        }

        /// <summary>
        /// Handles the AND level: splits on AND at top level, normalizes each conjunct.
        /// If a conjunct contains a top-level OR, parens are always emitted to preserve
        /// precedence — AND binds tighter than OR in SQL, so omitting them would be wrong.
        /// </summary>
        private static string NormalizeAtAndLevel(string expr)
        {
            // Strip any outer parens first to expose the AND/OR structure
            expr = StripOuterParens(expr);
            var conjuncts = SplitOnTopLevel(expr, " AND ");
            if (conjuncts.Count > 1)
            {
                var normalized = new System.Collections.Generic.List<string>(conjuncts.Count);
                foreach (string raw in conjuncts)
                {
                    string c = StripOuterParens(raw);
                    // Example: the conjunct "(b = 2 OR c = 3)" is stripped to "b = 2 OR c = 3",
                    // detected as an OR and re-wrapped. Both spellings of "x AND (y OR z)"
                    // therefore converge.
                    if (ContainsTopLevelOr(c))
                    {
                        // Always emit parens: required for SQL correctness.
                        normalized.Add($"({NormalizeAtOrLevel(c)})");
                    }
                    else
                    {
                        normalized.Add(c);
                    }
                }
                return string.Join(" AND ", normalized);
            }
            // With a single conjunct, only the one outer layer stripped above is removed.
            return expr;
        }

        /// <summary>Returns true when expr contains an OR keyword at the top level (outside quotes/parens).</summary>
        private static bool ContainsTopLevelOr(string expr)
        {
            return SplitOnTopLevel(expr, " OR ").Count > 1;
        }

        /// <summary>
        /// Splits expr on sep only at depth 0, respecting single-quoted strings.
        /// Match is case-insensitive (both " AND "/" and " variants, " OR "/" or ").
        /// </summary>
        internal static System.Collections.Generic.List<string> SplitOnTopLevel(string expr, string sep)
        {
            var parts = new System.Collections.Generic.List<string>();
            int depth = 0;
            int start = 0;
            int i = 0;

            while (i < expr.Length)
            {
                // Example: splitting "a AND (b AND c) AND 'x AND y'" on " AND " gives "a", "(b AND
                // c)" and "'x AND y'".
                if (expr[i] == '\'')
                {
                    // Skip quoted string ('' for escaped quotes)
                    i++;
                    while (i < expr.Length)
                    {
                        if (expr[i] == '\'')
                        {
                            i++;
                            if (i >= expr.Length || expr[i] != '\'') { break; }
                            i++;
                        }
                        else { i++; }
                    }
                }
                else if (expr[i] == '(') { depth++; i++; }
                else if (expr[i] == ')') { depth--; i++; }
                else if (depth == 0 && i + sep.Length <= expr.Length
                         && string.Compare(expr, i, sep, 0, sep.Length,
                                           System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    parts.Add(expr.Substring(start, i - start));
                    i += sep.Length;
                    start = i;
                }
                else { i++; }
            }

            // The tail is always added, so the result has at least one element; an empty expr
            // gives [""]. A ')' with no matching '(' drives depth below zero, and no split happens
            // after it.
            parts.Add(expr.Substring(start));
            return parts;
        }

        /// <summary>
        /// Strips one layer of outer parentheses if they enclose the entire expression.
        /// </summary>
        internal static string StripOuterParens(string s)
        {
            // Null becomes an empty string. Strings shorter than 2, or not starting with '(', come
            // back unchanged.
            if (s == null || s.Length < 2 || s[0] != '(') { return s ?? string.Empty; }

            int depth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\'')
                {
                    // skip quoted string — '' is the escape for a literal quote inside a string
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '\'')
                        {
                            i++;
                            if (i >= s.Length || s[i] != '\'') break; // closing quote
                            i++; // escaped '' — skip both quotes and continue
                        }
                        else i++;
                    }
                    i--; // compensate for the loop's i++
                }
                else if (s[i] == '(') { depth++; }
                else if (s[i] == ')')
                {
                    depth--;
                    // Here the first top-level ')' closes before the end, as in "(a) AND (b)". The
                    // leading '(' does not wrap everything, so nothing is stripped.
                    if (depth == 0 && i < s.Length - 1) { return s; }
                }
            }
            if (s.Length < 2) { return s; }
            // Only one layer is removed: "((a))" becomes "(a)".
            return s.Substring(1, s.Length - 2);
        }

        /// <summary>
        /// Example: INTERVAL '1 day', in any case, matches with group 1 = "1 day". A '' inside the
        /// literal stays in the group.
        /// </summary>
        private static readonly Regex IntervalPattern = new Regex(
            @"\bINTERVAL\s+'((?:[^']|'')*)'",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Quoted negative numeric literals with a numeric cast: '-5'::integer → -5
        private static readonly Regex NegativeNumberPattern = new Regex(
            @"'(-\d+(?:\.\d+)?)'::(?:integer|bigint|smallint|int2|int4|int8|numeric|float4|float8|real|double\s+precision)",
            RegexOptions.Compiled);

        // Full match for temporal literals with their ::type cast tail (anchored by boundary).
        // The literal body may contain doubled quotes, so `''` is part of the alternation.
        private static readonly Regex TemporalCastPattern = new Regex(
            @"'((?:[^']|'')*)'::(?:timestamp\s+without\s+time\s+zone|timestamp\s+with\s+time\s+zone|timestamp|time\s+without\s+time\s+zone|time\s+with\s+time\s+zone|timetz|time|date)(?!\w)",
            RegexOptions.Compiled);

        /// <summary>
        /// Distributes type casts over ARRAY constructors so that
        /// <c>ARRAY['a','b']::text[]</c> becomes <c>ARRAY['a'::text, 'b'::text]</c>.
        /// This ensures each element carries its type cast individually,
        /// so both array cast forms compare equal.
        /// </summary>
        private static string DistributeArrayCasts(string text)
        {
            // With no "::" anywhere, there is no array cast to distribute.
            if (!text.Contains("::"))
                return text;

            var sb = new System.Text.StringBuilder();
            int i = 0;

            while (i < text.Length)
            {
                if (text[i] == '\'')
                {
                    sb.Append(text[i++]);
                    while (i < text.Length)
                    {
                        sb.Append(text[i]);
                        if (text[i] == '\'')
                        {
                            i++;
                            if (i >= text.Length || text[i] != '\'') break;
                            sb.Append(text[i++]);
                        }
                        else i++;
                    }
                    // Literals are copied whole, so "array[" inside a string is never rewritten.
                    continue;
                }

                // The match is case-insensitive, so "ARRAY[" is also found by NormalizeLeafText,
                // which does not lowercase. arrayPrefix keeps the original spelling.
                if (i + 6 <= text.Length
                    && string.Compare(text, i, "array[", 0, 6, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // i + 5 is the '[' of "array[".
                    int bracketOpen = i + 5;
                    int bracketClose = FindMatchingCloseBracket(text, bracketOpen);

                    if (bracketClose > bracketOpen
                        && bracketClose + 2 < text.Length
                        && text[bracketClose + 1] == ':'
                        && text[bracketClose + 2] == ':')
                    {
                        int typeStart = bracketClose + 3;
                        int sq = typeStart;
                        // The element type runs up to the first "[]". Without a "[]" after the
                        // cast, the array is copied unchanged character by character.
                        while (sq + 1 < text.Length && !(text[sq] == '[' && text[sq + 1] == ']'))
                            sq++;

                        if (sq + 1 < text.Length && text[sq] == '[' && text[sq + 1] == ']')
                        {
                            // Example: "array['a', 'b']::text[]" gives elemType "text" and the
                            // output "array['a'::text, 'b'::text]".
                            string elemType = text.Substring(typeStart, sq - typeStart).TrimEnd();
                            var elements = SplitOnTopLevel(text.Substring(bracketOpen + 1, bracketClose - bracketOpen - 1), ",");

                            string arrayPrefix = text.Substring(i, 6);
                            sb.Append(arrayPrefix);
                            for (int k = 0; k < elements.Count; k++)
                            {
                                if (k > 0) sb.Append(", ");
                                sb.Append(elements[k].Trim()).Append("::").Append(elemType);
                            }
                            sb.Append(']');
                            // Resume after the "[]". The original "::type[]" is dropped, since
                            // each element now carries the cast.
                            i = sq + 2;
                            continue;
                        }
                    }
                }

                sb.Append(text[i++]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// openPos must be the '[' itself. Quoted text is skipped, so a ']' inside a literal does
        /// not count. Returns -1 when unbalanced.
        /// </summary>
        private static int FindMatchingCloseBracket(string text, int openPos)
        {
            int depth = 0;
            for (int i = openPos; i < text.Length; i++)
            {
                if (text[i] == '\'')
                {
                    i++;
                    while (i < text.Length)
                    {
                        if (text[i] == '\'') { i++; if (i >= text.Length || text[i] != '\'') break; i++; }
                        else i++;
                    }
                    // Step back so the for-loop's i++ lands on the character after the closing
                    // quote.
                    i--;
                    continue;
                }
                if (text[i] == '[') depth++;
                else if (text[i] == ']')
                {
                    depth--;
                    if (depth == 0) return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// openPos must be the '(' itself, so depth becomes 1 on the first iteration. Returns -1
        /// when unbalanced, and parens inside literals are ignored.
        /// </summary>
        private static int FindMatchingCloseParen(string text, int openPos)
        {
            int depth = 0;
            for (int i = openPos; i < text.Length; i++)
            {
                if (text[i] == '\'')
                {
                    i++;
                    while (i < text.Length)
                    {
                        if (text[i] == '\'') { i++; if (i >= text.Length || text[i] != '\'') break; i++; }
                        else i++;
                    }
                    // Step back so the for-loop's i++ lands on the character after the closing
                    // quote.
                    i--;
                }
                else if (text[i] == '(') depth++;
                else if (text[i] == ')')
                {
                    depth--;
                    if (depth == 0) return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Removes a redundant paren pair directly after FROM: "from (a join b on ...)" becomes
        /// "from a join b on ...". A parenthesized body that starts with SELECT or WITH is a
        /// subquery and keeps its parens.
        /// </summary>
        private static string StripFromOuterJoinParen(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] == '\'') { i = SkipStringLiteral(text, i); continue; }
                if (text[i] == '"') { i = SkipQuotedIdent(text, i); continue; }
                // This is an ordinal lowercase match with exactly one space, so it relies on the
                // earlier lowercasing and whitespace collapsing.
                if (i + 6 <= text.Length && string.Compare(text, i, "from (", 0, 6, System.StringComparison.Ordinal) == 0)
                {
                    int openPos = i + 5;
                    int closePos = FindMatchingCloseParen(text, openPos);
                    if (closePos < 0) { i += 6; continue; }
                    // body between parens
                    int start = openPos + 1;
                    int bodyStart = start;
                    while (bodyStart < closePos && text[bodyStart] == ' ') bodyStart++;
                    // An empty "from ()" counts as strippable.
                    bool bodyOk = closePos <= start
                        || !(StartsWithKeyword(text, bodyStart, "select") || StartsWithKeyword(text, bodyStart, "with"));
                    if (bodyOk)
                    {
                        // must be followed by whitespace, ')' or the end of the text
                        int after = closePos + 1;
                        // A comma or any other character directly after the ')' keeps the parens.
                        if (after >= text.Length || text[after] == ' ' || text[after] == ')')
                        {
                            // Example: "from (a join b on x = y) where z" becomes "from a join b
                            // on x = y where z". i stays put, so a "from ((...))" loses its next
                            // layer on the following check.
                            text = text.Substring(0, openPos) + text.Substring(start, closePos - start) + text.Substring(closePos + 1);
                            continue; // re-scan from same position since the parens collapsed
                        }
                    }
                    i += 6;
                    continue;
                }
                i++;
            }
            return text;
        }

        /// <summary>
        /// Removes one redundant paren pair around a JOIN's ON predicate:
        ///   "... on ((expr))" → "... on (expr)"
        /// Only strips when both pairs enclose the same predicate, so
        /// "... on ((a.x = 1)) or (a.y is null)" is left alone.
        /// </summary>
        private static string StripOnDoubleParens(string text)
        {
            if (!text.Contains("on (("))
                return text;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] == '\'')
                {
                    int skip = SkipStringLiteral(text, i);
                    sb.Append(text, i, skip - i);
                    i = skip;
                    continue;
                }
                if (text[i] == '"')
                {
                    int skip = SkipQuotedIdent(text, i);
                    sb.Append(text, i, skip - i);
                    i = skip;
                    continue;
                }
                if (i + 6 <= text.Length && string.Compare(text, i, " on ((", 0, 6, System.StringComparison.Ordinal) == 0)
                {
                    // innerOpen is the first '(' at i + 4 and outerOpen the second '(' at i + 5.
                    int innerOpen = i + 4;
                    int outerOpen = i + 5;
                    int innerClose = FindMatchingCloseParen(text, innerOpen);
                    int outerClose = FindMatchingCloseParen(text, outerOpen);
                    // The two closers must be adjacent: innerOpen's ')' comes directly after
                    // outerOpen's ')'.
                    if (innerClose > 0 && outerClose > 0 && innerClose == outerClose + 1)
                    {
                        // inner == outer + 1: structure is "on ((" + body + "))" — strip one pair.
                        sb.Append(" on ");
                        // Both pairs are dropped: " on ((a.x = b.x))" becomes " on a.x = b.x".
                        sb.Append(text, outerOpen + 1, outerClose - outerOpen - 1);
                        i = innerClose + 1;
                        continue;
                    }
                }
                sb.Append(text[i++]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Removes a redundant paren pair immediately following the given SQL clause keyword
        /// when the pair wraps the entire clause body. Safe to strip when the close paren is
        /// immediately followed by end-of-string, a closing paren of an enclosing subquery, or
        /// the start of a later clause keyword (group by, order by, having, limit, union, etc.).
        /// </summary>
        private static string StripOuterClauseParen(string text, string keyword)
        {
            string marker = " " + keyword + " (";
            int startIdx = 0;
            while (true)
            {
                int clauseStart = IndexOfOutsideQuotes(text, marker, startIdx);
                if (clauseStart < 0) { break; }
                int openPos = clauseStart + marker.Length - 1;  // position of the '(' in the marker
                int closePos = FindMatchingCloseParen(text, openPos);
                if (closePos < 0) { startIdx = clauseStart + 1; continue; }
                int afterClose = closePos + 1;
                string rest = afterClose < text.Length ? text.Substring(afterClose).TrimStart() : "";
                // Example: " where (a = 1) order by x" becomes " where a = 1 order by x". " where
                // (a = 1) and b = 2" is kept, because the rest starts with "and".
                bool safe = rest.Length == 0 || rest[0] == ')'
                    || StartsWithKeyword(rest, 0, "group") || StartsWithKeyword(rest, 0, "order")
                    || StartsWithKeyword(rest, 0, "having") || StartsWithKeyword(rest, 0, "limit")
                    || StartsWithKeyword(rest, 0, "union") || StartsWithKeyword(rest, 0, "except")
                    || StartsWithKeyword(rest, 0, "intersect");
                if (safe)
                {
                    text = text.Substring(0, openPos) + text.Substring(openPos + 1, closePos - openPos - 1) + text.Substring(closePos + 1);
                    // Resume scanning at the position of the removed open paren.
                    startIdx = clauseStart + marker.Length - 1;
                }
                else
                {
                    // Move past this match so the search cannot find the same marker again.
                    startIdx = clauseStart + 1;
                }
            }
            return text;
        }

        /// <summary>
        /// Strips the parens around a sort key in ORDER BY: "order by (expr)" or
        /// "order by (expr) desc" becomes "order by expr". A parenthesized key is stripped only
        /// when followed by the end of the text, a comma, or ASC/DESC/NULLS. Function-call parens,
        /// string literals and quoted identifiers pass through unchanged.
        /// </summary>
        private static string StripOrderByExprParens(string text)
        {
            // Only the first " order by " outside quotes is handled, even when it sits inside a
            // subquery.
            int orderByIdx = IndexOfOutsideQuotes(text, " order by ", 0);
            if (orderByIdx < 0) { return text; }
            System.Text.StringBuilder output = new System.Text.StringBuilder();
            // 10 is the length of " order by ".
            output.Append(text, 0, orderByIdx + 10);   // " order by "
            int pos = orderByIdx + 10;
            int depth = 0;
            while (pos < text.Length)
            {
                if (text[pos] == '\'')
                {
                    // copy the quoted string literal verbatim and skip past it
                    int skipTo = SkipStringLiteral(text, pos);
                    output.Append(text, pos, skipTo - pos);
                    pos = skipTo;
                    continue;
                }
                if (text[pos] == '"')
                {
                    // copy the quoted identifier verbatim and skip past it
                    int skipTo = SkipQuotedIdent(text, pos);
                    output.Append(text, pos, skipTo - pos);
                    pos = skipTo;
                    continue;
                }
                if (text[pos] == ')')
                {
                    // A ')' at depth 0 closes the enclosing subquery. The rest is copied verbatim,
                    // so nothing after this ORDER BY is rewritten.
                    if (depth == 0)
                    {
                        output.Append(text, pos, text.Length - pos);
                        break;
                    }
                    depth--;
                    output.Append(text[pos++]);
                    continue;
                }
                if (text[pos] == '(')
                {
                    // check if this is a function call — if so, skip the paren-strip logic
                    bool prevIdChar = pos > 0 && (char.IsLetterOrDigit(text[pos - 1]) || text[pos - 1] == '_' || text[pos - 1] == '"');
                    if (!prevIdChar)
                    {
                        int matched = FindMatchingCloseParen(text, pos);
                        if (matched > pos)
                        {
                            int afterClose = matched + 1;
                            string rest = afterClose < text.Length ? text.Substring(afterClose).TrimStart() : "";
                            // Example: " order by (a + b) desc, (c)" becomes " order by a + b
                            // desc, c".
                            if (rest.Length == 0 || rest[0] == ',' ||
                                StartsWithKeyword(rest, 0, "desc") || StartsWithKeyword(rest, 0, "asc") ||
                                StartsWithKeyword(rest, 0, "nulls"))
                            {
                                output.Append(text, pos + 1, matched - pos - 1);
                                pos = matched + 1;
                                continue;
                            }
                        }
                    }
                    // Parens that are kept still count toward depth, so their ')' is not mistaken
                    // for the subquery end.
                    depth++;
                }
                output.Append(text[pos]);
                pos++;
            }
            return output.ToString();
        }

        /// <summary>
        /// Strips an alias prefix from qualified column references when the query has only one
        /// FROM table. E.g. with "vemployee v": "v.address1" becomes "address1".
        ///
        /// The match key is the alias the FROM clause introduces — either the explicit alias
        /// that follows the table name, or the table's leaf name when there is no alias
        /// ("vname.col" → "col").
        ///
        /// Only applies when the top-level FROM clause contains no join.
        /// </summary>
        private static string StripSingleTableAliasPrefix(string text)
        {
            // Only the first top-level " from " is used; FROMs inside parens are skipped.
            int fromIdx = IndexOfTopLevel(text, " from ", 0);
            if (fromIdx < 0) { return text; }
            int fromBodyStart = fromIdx + 6; // skip " from "
            // The FROM body ends at the next top-level clause keyword, at a depth-0 ')', or at the
            // end of the text.
            int fromBodyEnd = FindClauseBoundary(text, fromBodyStart);
            string fromClause = text.Substring(fromBodyStart, fromBodyEnd - fromBodyStart).Trim();
            // Must contain no join keyword.
            if (ContainsTopLevelJoin(fromClause)) { return text; }
            // Parse the single FROM item: "[schema.]table-or-view [alias]".
            string[] parts = fromClause.Split(' ');
            // Splitting on single spaces relies on NormalizeWhitespace having collapsed runs.
            string tablePart = parts[0];
            string prefix;
            // Examples: "vemployee as v" gives alias index 2 and prefix "v". "hr.vemployee v"
            // gives "v". "hr.vemployee" alone gives "vemployee".
            int aliasIdx = parts.Length >= 3 && parts[1] == "as" ? 2 : 1;
            if (parts.Length > aliasIdx && IsIdentifier(parts[aliasIdx]))
            {
                prefix = parts[aliasIdx];
            }
            else
            {
                int dotIdx = tablePart.LastIndexOf('.');
                prefix = dotIdx >= 0 ? tablePart.Substring(dotIdx + 1) : tablePart;
            }
            if (string.IsNullOrEmpty(prefix)) { return text; }
            // Example: "select v.a from vemployee v where v.b = 1" becomes "select a from
            // vemployee v where b = 1".
            return StripIdentifierPrefix(text, prefix);
        }

        /// <summary>
        /// Removes occurrences of "prefix." where "prefix" is immediately preceded by a
        /// non-identifier character. Preserves quoted strings and quoted identifiers.
        /// </summary>
        private static string StripIdentifierPrefix(string text, string prefix)
        {
            string needle = prefix + ".";
            // Quick exit when the prefix never appears.
            if (!text.Contains(needle)) { return text; }
            System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                // skip string literal
                if (text[i] == '\'')
                {
                    int literalEnd = SkipStringLiteral(text, i);
                    sb.Append(text, i, literalEnd - i);
                    i = literalEnd;
                    continue;
                }
                // skip double-quoted identifier
                if (text[i] == '"')
                {
                    int identEnd = SkipQuotedIdent(text, i);
                    sb.Append(text, i, identEnd - i);
                    i = identEnd;
                    continue;
                }
                // check for prefix.
                if (i + needle.Length <= text.Length
                    && string.Compare(text, i, needle, 0, needle.Length, System.StringComparison.Ordinal) == 0)
                {
                    // A non-identifier character must come before the match, so with prefix "v"
                    // the "v." inside "xv.col" is kept.
                    bool prevIsIdentifier = i > 0 && (char.IsLetterOrDigit(text[i - 1]) || text[i - 1] == '_' || text[i - 1] == '"');
                    if (!prevIsIdentifier)
                    {
                        // strip the prefix
                        i += needle.Length;
                        continue;
                    }
                }
                sb.Append(text[i]);
                i++;
            }
            return sb.ToString();
        }

        private static bool ContainsTopLevelJoin(string fromClause)
        {
            // rough test — looks for " join" at depth 0, skipping over any sub-parenthesized groups.
            int depth = 0;
            int i = 0;
            while (i < fromClause.Length)
            {
                if (fromClause[i] == '\'') { i = SkipStringLiteral(fromClause, i); continue; }
                if (fromClause[i] == '"') { i = SkipQuotedIdent(fromClause, i); continue; }
                if (fromClause[i] == '(') { depth++; i++; continue; }
                if (fromClause[i] == ')') { depth--; i++; continue; }
                // Any ordinal " join" at depth 0 counts, so "left join", "cross join" and so on
                // all return true. Input must be lowercase.
                if (depth == 0 && i + 5 <= fromClause.Length
                    && string.Compare(fromClause, i, " join", 0, 5, System.StringComparison.Ordinal) == 0)
                {
                    return true;
                }
                i++;
            }
            return false;
        }

        /// <summary>
        /// Normalizes an expression for view parity comparison: strips outer parens,
        /// splits and normalizes each part, and re-parenthesizes compound sub-expressions
        /// so that precedence-based paren differences don't cause false positives.
        /// </summary>
        private static string NormalizeViewExpressionParens(string expr)
        {
            // Same shape as NormalizeParens, but the joins use lowercase " or " and " and ",
            // matching a query that has already been lowercased.
            expr = StripOuterParens(expr);
            return NormalizeViewExprAtOrLevel(expr);
        }

        /// <summary>
        /// OR-level handling at the view-parity level. Splits on OR at the top level,
        /// normalizes each disjunct at the AND level, and strips its outer parens.
        /// </summary>
        private static string NormalizeViewExprAtOrLevel(string expr)
        {
            // SplitOnTopLevel is case-insensitive, so " OR " splits here too.
            var disjuncts = SplitOnTopLevel(expr, " or ");
            if (disjuncts.Count > 1)
            {
                var normalized = new System.Collections.Generic.List<string>(disjuncts.Count);
                foreach (string d in disjuncts)
                {
                    normalized.Add(StripOuterParens(NormalizeViewExprAtAndLevel(d)));
                }
                return string.Join(" or ", normalized);
            }
            return NormalizeViewExprAtAndLevel(expr);
        }

        /// <summary>
        /// AND-level normalization for view parity: parens around an OR sub-expression are
        /// re-emitted to preserve precedence (AND binds tighter than OR).
        /// </summary>
        private static string NormalizeViewExprAtAndLevel(string expr)
        {
            expr = StripOuterParens(expr);
            var conjuncts = SplitOnTopLevel(expr, " and ");
            if (conjuncts.Count > 1)
            {
                var normalized = new System.Collections.Generic.List<string>(conjuncts.Count);
                foreach (string raw in conjuncts)
                {
                    string c = StripOuterParens(raw);
                    if (ViewContainsTopLevelOr(c))
                    {
                        normalized.Add($"({NormalizeViewExprAtOrLevel(c)})");
                    }
                    else
                    {
                        normalized.Add(c);
                    }
                }
                return string.Join(" and ", normalized);
            }
            return expr;
        }

        /// <summary>Returns true when expr contains an "or" keyword at the top level.</summary>
        private static bool ViewContainsTopLevelOr(string expr)
        {
            return SplitOnTopLevel(expr, " or ").Count > 1;
        }

        /// <summary>
        /// Finds the first occurrence of a sequence in the SQL text while ignoring
        /// content inside string literals or parenthesized groups.
        /// </summary>
        private static int IndexOfTopLevel(string text, string needle, int startIdx)
        {
            // depth counts from startIdx, so startIdx must itself be at top level.
            int depth = 0;
            int i = startIdx;
            while (i < text.Length)
            {
                if (text[i] == '\'') { i = SkipStringLiteral(text, i); continue; }
                if (text[i] == '"') { i = SkipQuotedIdent(text, i); continue; }
                if (text[i] == '(') { depth++; i++; continue; }
                if (text[i] == ')') { depth--; i++; continue; }
                if (depth == 0 && i + needle.Length <= text.Length
                    && string.Compare(text, i, needle, 0, needle.Length, System.StringComparison.Ordinal) == 0)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Finds the end of the current SQL clause — end of string, the close paren of an
        /// enclosing subquery, or the next top-level clause keyword.
        /// </summary>
        private static int FindClauseBoundary(string text, int start)
        {
            // The keywords need surrounding spaces, so a name like "wherex" does not end the
            // clause.
            string[] clauseKeywords = { " where ", " group by", " order by", " having ", " limit ", " union ", " except ", " intersect " };
            int depth = 0;
            int i = start;
            while (i < text.Length)
            {
                if (text[i] == '\'') { i = SkipStringLiteral(text, i); continue; }
                if (text[i] == '"') { i = SkipQuotedIdent(text, i); continue; }
                if (text[i] == '(') { depth++; i++; continue; }
                if (text[i] == ')')
                {
                    // A close paren at depth 0 means we reached the end of a subquery expression.
                    if (depth == 0) { return i; }
                    depth--; i++; continue;
                }
                if (depth == 0)
                {
                    foreach (string kw in clauseKeywords)
                    {
                        if (i + kw.Length <= text.Length && string.Compare(text, i, kw, 0, kw.Length, System.StringComparison.Ordinal) == 0)
                        {
                            return i;
                        }
                    }
                }
                i++;
            }
            return text.Length;
        }

        /// <summary>
        /// Finds the first occurrence of `needle` that is not inside a string literal or
        /// double-quoted identifier. Used for clause-keyword searches so that quoted table or
        /// column names containing SQL keywords aren't mistaken for real clause starts.
        /// </summary>
        private static int IndexOfOutsideQuotes(string text, string needle, int startIdx)
        {
            // Unlike IndexOfTopLevel, this does not track parens, so it also finds markers inside
            // subqueries.
            int i = startIdx;
            while (i < text.Length)
            {
                if (text[i] == '\'') { i = SkipStringLiteral(text, i); continue; }
                if (text[i] == '"') { i = SkipQuotedIdent(text, i); continue; }
                if (i + needle.Length <= text.Length
                    && string.Compare(text, i, needle, 0, needle.Length, System.StringComparison.Ordinal) == 0)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Returns true if the given position is the start of a whole keyword (not inside an identifier).
        /// </summary>
        private static bool StartsWithKeyword(string text, int pos, string keyword)
        {
            if (pos + keyword.Length > text.Length) { return false; }
            if (string.Compare(text, pos, keyword, 0, keyword.Length, System.StringComparison.Ordinal) != 0) { return false; }
            int after = pos + keyword.Length;
            // The match is ordinal and whole-word: "desc" matches in "desc," and at the end of
            // text, but not in "description".
            return after >= text.Length || (!char.IsLetterOrDigit(text[after]) && text[after] != '_');
        }

        private static bool IsIdentifier(string s)
        {
            // Unquoted identifier shape only: a letter or '_' first, then letters, digits or '_'.
            // "v1" passes; "1v" and "\"v\"" do not.
            if (string.IsNullOrEmpty(s)) { return false; }
            if (!char.IsLetter(s[0]) && s[0] != '_') { return false; }
            return s.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        private static string NormalizeClauseExpressions(string text, string keyword)
        {
            // The marker needs spaces on both sides, so text like "onx" or "upon" does not match "
            // on ".
            string marker = " " + keyword + " ";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                int clauseStart = IndexOfOutsideQuotes(text, marker, i);
                if (clauseStart == -1)
                {
                    sb.Append(text.Substring(i));
                    break;
                }
                sb.Append(text, i, clauseStart + marker.Length - i);
                int exprStart = clauseStart + marker.Length;
                // WHERE bodies end at the next clause keyword. ON bodies are cut earlier, at the
                // next top-level join keyword.
                int exprEnd = FindClauseBoundary(text, exprStart);
                if (keyword == "on")
                {
                    exprEnd = FindJoinBoundary(text, exprStart, exprEnd);
                }
                string expr = text.Substring(exprStart, exprEnd - exprStart);
                string normalizedExpr = NormalizeViewExpressionParens(expr);
                sb.Append(normalizedExpr);
                // exprEnd is always past the marker, so i moves forward on every iteration and the
                // loop ends.
                i = exprEnd;
            }
            return sb.ToString();
        }

        private static int FindJoinBoundary(string text, int start, int end)
        {
            // The earliest top-level join keyword before end wins. " natural " covers every
            // natural join form.
            foreach (string kw in new[] { " join ", " left join ", " right join ", " full join ", " cross join ", " natural " })
            {
                int idx = IndexOfTopLevel(text, kw, start);
                if (idx >= 0 && idx < end) { end = idx; }
            }
            return end;
        }

        private static int SkipStringLiteral(string text, int i)
        {
            // i must be on the opening quote. Returns the index just past the closing quote, or
            // text.Length when unterminated; 'it''s' is skipped as one literal.
            i++;
            while (i < text.Length)
            {
                if (text[i] == '\'')
                {
                    i++;
                    if (i >= text.Length || text[i] != '\'') { break; }
                    i++;
                }
                else { i++; }
            }
            return i;
        }

        private static int SkipQuotedIdent(string text, int i)
        {
            // skip a double-quoted identifier (e.g. "tablename") — content is opaque
            i++; // skip opening quote
            // A doubled "" ends one identifier, and the next call skips the following one, so the
            // same span is covered.
            while (i < text.Length && text[i] != '"') { i++; }
            if (i < text.Length) { i++; } // skip closing quote
            return i;
        }
    }
}
