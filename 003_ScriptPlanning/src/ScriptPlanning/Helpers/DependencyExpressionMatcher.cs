using Utils;

namespace ScriptPlanning;

/// <summary>
/// Helpers for detecting references in SQL bodies (functions, views) to database objects.
/// </summary>
internal static class DependencyExpressionMatcher
{
    public static bool ReferencesFunction(string expression, string functionName)
    {
        // A null or blank expression or function name gives false, so the regex cache only ever
        // sees non-blank input.
        if (string.IsNullOrWhiteSpace(expression) || string.IsNullOrWhiteSpace(functionName))
            return false;

        return DependencyRegexCache.FunctionCallMatch(expression, functionName);
    }
}
