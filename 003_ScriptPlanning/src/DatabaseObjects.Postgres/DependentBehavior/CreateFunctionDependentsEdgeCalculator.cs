/*
 * For operator, cast and event trigger creations, finds the function the object names and returns
 * the positions in allChanges of the CreateFunction changes whose base name that function name
 * refers to. The object is read from XObject, falling back to YObject. Any other statement type, a
 * missing object, or a blank function name gives an empty list. DependencyChangeIndex narrows the
 * scan to CreateFunction candidates.
 */
namespace ScriptPlanning
{
    public class CreateFunctionDependentsEdgeCalculator: IEdgeCalculator
    {
        public System.Collections.Generic.List<int> GetStartNodes(ScriptChange scriptChange, System.Collections.Generic.List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            System.Collections.Generic.List<int> startNodeSignatures = new System.Collections.Generic.List<int>();

            // Only these three statement types carry a function reference. Every other type
            // returns before any scan.
            StatementType With;
            With = scriptChange.Statement.StatementType;
            string func;
            if (With == StatementType.CreateOperator)
            {
                // The `as` cast yields null when the object is not an operator. The null then
                // travels through func to the blank-name check below.
                DatabaseObjects.IOperator op = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as DatabaseObjects.IOperator;
                func = op == null ? null : op.Function?.Name;
            }
            else if (With == StatementType.CreateCast)
            {
                DatabaseObjects.ICast cast = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as DatabaseObjects.ICast;
                func = cast == null ? null : cast.WithFunction;
            }
            else if (With == StatementType.CreateEventTrigger)
            {
                DatabaseObjects.IEventTrigger et = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as DatabaseObjects.IEventTrigger;
                func = et == null ? null : et.FunctionName;
            }
            else
            {
                return startNodeSignatures;
            }

            // With no function name there is nothing to match, so no CreateFunction change is
            // scanned.
            if (string.IsNullOrWhiteSpace(func))
            {
                return startNodeSignatures;
            }

            foreach (int i in typeIndex.Of(StatementType.CreateFunction))
            {
                // The statement type is checked again even for indices the type index supplied, so
                // a mismatched entry is skipped instead of cast.
                if (allChanges[i].Statement.StatementType != StatementType.CreateFunction)
                    continue;

                DatabaseObjects.IFunction function = (allChanges[i].Comparison.XObject ?? allChanges[i].Comparison.YObject) as DatabaseObjects.IFunction;
                if (function != null && RefersTo(func, function.BaseName))
                    startNodeSignatures.Add(i);
            }

            return startNodeSignatures;
        }

        /// <summary>
        /// Both strings must be non-blank before DependencyRegexCache.WholeWordMatch runs. The
        /// reference is passed first and the base name second.
        /// </summary>
        private static bool RefersTo(string reference, string name)
        {
            return !string.IsNullOrWhiteSpace(reference)
                && !string.IsNullOrWhiteSpace(name)
                && DependencyRegexCache.WholeWordMatch(reference, name);
        }
    }
}
