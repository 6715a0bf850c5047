/*
 * Declares comparing two snapshots, each narrowed to a named schema, under comparison options.
 * Results go out one at a time through saveComparison, while progress, cancellation and exceptions
 * go through optional callbacks.
 */
using System;
using Comparison.Comparers;
using DraraVia.Models;
using ScriptPlanning;

namespace DraraVia.Services;

public interface IComparisonCreator 
{
    public void CreateComparison(Snapshot x, Snapshot y, string xSchemaToCompare, string ySchemaToCompare,
        ComparisonOptions comparisonOptions, Action<Comparison.Comparison> saveComparison,
        Action<string> progressReporter = null, Func<bool> shouldCancel = null,
        Action<Exception> onException = null, IComparisonModelsQuerier comparisonModelsQuerier = null);
}
