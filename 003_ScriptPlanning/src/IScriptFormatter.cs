using ScriptPlanning;
using Scripting.ParseTree;

namespace Scripting.Formatting;

/// <summary>
/// Knows how to format scripts
/// </summary>
public interface IScriptFormatter
{
    /// <summary>
    /// The overloads format a whole plan, one statement, or a parse-tree node.
    /// </summary>
    FormattedScript Format(ScriptPlan scriptPlan);

    string Format(ScriptStatement scriptStatement);

    FormattedScript Format(Node node);
}
