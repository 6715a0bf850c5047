/*
 * Runs a full comparison, reporting progress, handing Comparison results to saveComparison,
 * polling shouldCancel and routing errors to onException.
 */
using System;
using Comparison.Comparers;

namespace Comparison;

public interface IFullComparisonBuilder
{
    string Description { get; }
    void Build(
        Action<string> progressReporter,
        Action<Comparison> saveComparison,
        Func<bool> shouldCancel,
        Action<Exception> onException,
        ComparisonOptions comparisonOptions);
}
