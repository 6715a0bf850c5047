using Catalogs;
using Comparison;
using DatabaseObjects;

namespace ScriptPlanning;

/// <summary>
/// Knows how to generate alter scripts for a generic type T
/// </summary>
public interface IAlterPlanner<T>
   where T : INameable
{
    /// <summary>
    /// Plans an alter statement to alter an object from one version to another
    /// </summary>
    void Plan(ScriptPlan script, Scripting.Statements.Create.Table.ScriptingOptions scriptingOptions, Comparison.Comparison<T> toBeAltered);
}
