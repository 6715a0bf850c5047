/*
 * Runs changes, parse-tree nodes or single statements through an ordered list of formatters,
 * appending output to a FormattedScript or returning text.
 */
namespace Scripting.Formatting
{
    public class ScriptFormatter
    {
        private readonly IEnumerable<Formatter> m_Formatters;

        public ScriptFormatter(params Formatter[] formatters)
        {
            m_Formatters = formatters;
        }

        public FormattedScript Format(ScriptPlanning.ScriptPlan scriptPlan)
        {
            var ret = new FormattedScript();

            IEnumerable<ScriptPlanning.ScriptChange> changes;

            // Dependency order is applied only when it has exactly one entry per change, and
            // out-of-range indexes are dropped. For example, 3 changes with order [2,5,0] yield
            // changes 2 and 0. Any count mismatch falls back to the plan's own order.
            if (scriptPlan.DependencyOrder.Count == scriptPlan.Changes.Count)
            {
                changes = scriptPlan.DependencyOrder
                                        .Where(i => i >= 0 && i < scriptPlan.Changes.Count)
                                        .Select(i => scriptPlan.Changes[i]);
            }
            else
            {
                changes = scriptPlan.Changes;
            }

            foreach (var change in changes)
            {
                foreach (var formatter in m_Formatters)
                {
                    // The first formatter that reports it handled the change ends the search; a
                    // change no formatter accepts adds nothing.
                    if (formatter.Format(change, ret))
                        break;
                }
            }

            return ret;
        }

        public FormattedScript Format(params Scripting.ParseTree.Node[] statements)
        {
            var ret = new FormattedScript();

            foreach (var statement in statements)
            {
                foreach (var formatter in m_Formatters)
                {
                    // The loop breaks unconditionally, so each node goes to the first formatter
                    // only.
                    formatter.Format(statement, ret);
                    break;
                }
            }

            return ret;
        }

        public string Format(ScriptPlanning.ScriptStatement statement)
        {
            foreach (var formatter in m_Formatters)
            {
                var formattedStatement = formatter.Format(statement);
                if (!string.IsNullOrWhiteSpace(formattedStatement)) return formattedStatement;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Format emits, in this order, an optional newline, space and tab, then the value, then an
    /// optional trailing space.
    /// </summary>
    public class ValueFormattingRule
    {
        public string Value { get; set; }
        public bool NewLine { get; set; }
        public bool SpaceBefore { get; set; }
        public bool SpaceAfter { get; set; }
        public bool Indent { get; set; }

        string Space
        {
            get { return " "; }
        }

        string Tab
        {
            get { return "    "; }
        }

        public IEnumerable<string> Format(string value)
        {
            if (NewLine)
                yield return Environment.NewLine;

            if (SpaceBefore)
                yield return Space;

            if (Indent)
                yield return Tab;

            yield return value;

            if (SpaceAfter)
                yield return Space;
        }
    }
}
