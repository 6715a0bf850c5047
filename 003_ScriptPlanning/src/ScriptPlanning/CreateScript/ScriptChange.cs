/*
 * Records one planned script statement together with the comparison that produced it, the objects
 * it touches and the differences behind it. Each constructor copies the caller's collections into
 * new lists, so later edits to those collections do not reach the change. DependsOnChanges and
 * RequiredByChanges start empty and are filled by other code.
 */
using Comparison;
using DatabaseObjects;
using Scripting;
using System.Collections.Generic;

namespace ScriptPlanning
{
    public class ScriptChange
    {
        public List<ScriptChange> DependsOnChanges { get; } = new List<ScriptChange>();
        public List<ScriptChange> RequiredByChanges { get; } = new List<ScriptChange>();

        public ScriptChange(
            ScriptStatement statement,
            Comparison.Comparison comparison,
            List<INameable> affectedObjects,
            IEnumerable<IDifference> differences)
        {
            Statement = statement;
            Comparison = comparison;
            // When no differences are given, the list is empty rather than null, so readers can
            // enumerate it without a check.
            Differences = differences == null
                ? new List<IDifference>()
                : new List<IDifference>(differences);
            AffectedObjects = new List<INameable>(affectedObjects);
        }

        public ScriptChange(ScriptStatement statement, Comparison.Comparison comparison, INameable affectedObject, IEnumerable<IDifference> differences)
            : this(statement, comparison, new List<INameable> { affectedObject }, differences) { }

        /// <summary>
        /// Used for statements with no related comparison: Comparison stays null, and both lists
        /// start empty.
        /// </summary>
        public ScriptChange(ScriptStatement statement)
        {
            Statement = statement;
            Comparison = null;
            Differences = new List<IDifference>();
            AffectedObjects = new List<INameable>();
        }

        public ScriptStatement Statement { get; }
        public Comparison.Comparison Comparison { get; }
        public List<IDifference> Differences { get; }
        public List<INameable> AffectedObjects { get; }
    }
}
