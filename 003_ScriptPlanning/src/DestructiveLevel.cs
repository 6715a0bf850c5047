namespace ScriptPlanning;

/// <summary>
/// Indicates how destructive a change is
/// </summary>
public enum DestructiveLevel
{
    /// <summary>
    /// Values rise with severity, so levels can be compared numerically.
    /// </summary>
    Safe = 0,

    Warning = 1,

    Destructive = 2
}
