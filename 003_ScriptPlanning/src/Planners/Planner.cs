/*
 * Base type for script planners. It gives subclasses two Plan overloads to choose from, plus
 * helpers that pick comparisons out of the plan by direction and by object type.
 */
using Comparison.Comparers.Cluster;
using Comparison.Difference;
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

using Comparison;

public abstract class Planner
{
    /// <summary>
    /// The querier-taking overload forwards to the two-argument one, which does nothing by default,
    /// so a subclass overrides whichever overload it needs.
    /// </summary>
    public virtual void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, IComparisonModelsQuerier comparisonModelsQuerier)
    {
        Plan(script, scriptingOptions);
    }

    public virtual void Plan(ScriptPlan script, ScriptingOptions scriptingOptions) { }

    protected List<Comparison<T>> ObjectsToBeCreated<T>(ScriptPlan script) where T : INameable
    {
        // An object is created when it exists only on the source: deploying to X means only in Y.
        // The type test is made on that existing side.
        DiffStatus createStatus = script.Direction == ScriptingDirection.DeployingToX
            ? DiffStatus.OnlyInY
            : DiffStatus.OnlyInX;

        var objects = new List<Comparison<T>>();

        foreach (var comparison in script.ComparisonsWithStatus(createStatus))
        {
            var obj = createStatus == DiffStatus.OnlyInX 
                ? comparison.XObject 
                : comparison.YObject;

            if (obj is T)
                objects.Add(comparison as Comparison<T>);
        }

        return objects;
    }

    /// <summary>
    /// Unlike the other helpers, this one returns untyped comparisons and puts no constraint on T.
    /// </summary>
    protected List<Comparison> ObjectsToBeDropped<T>(ScriptPlan script)
    {
        DiffStatus dropStatus = script.Direction == ScriptingDirection.DeployingToX
            ? DiffStatus.OnlyInX
            : DiffStatus.OnlyInY;

        var objects = new List<Comparison>();

        foreach (var comparison in script.ComparisonsWithStatus(dropStatus))
        {
            var obj = dropStatus == DiffStatus.OnlyInX 
                ? comparison.XObject 
                : comparison.YObject;

            if (obj is T)
                objects.Add(comparison);
        }

        return objects;
    }

    /// <summary>
    /// A Different comparison is kept only when both its X and Y objects are of type T.
    /// </summary>
    protected List<Comparison<T>> ObjectsToBeAltered<T>(ScriptPlan script) where T : INameable
    {
        var objects = new List<Comparison<T>>();

        foreach (var comparison in script.ComparisonsWithStatus(DiffStatus.Different))
        {
            if (comparison.XObject is T && comparison.YObject is T)
                objects.Add(comparison as Comparison<T>);
        }

        return objects;
    }
}
