/*
 * Runs a fixed list of per-kind comparison builders one after another, announcing each by its
 * Description before it builds.
 */
using Comparison.Comparers;

namespace Comparison;

public class FullComparisonBuilder
{
    public FullComparisonBuilder(params IFullComparisonBuilder[] fullComparisonBuilder)
    {
        FullComparisonBuilders = new List<IFullComparisonBuilder>(fullComparisonBuilder);
    }

    private List<IFullComparisonBuilder> FullComparisonBuilders { get; }

    public void Build(Action<string> progressReporter, Action<Comparison> saveComparison, 
        Action<Exception> onException, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
    {
        FullComparisonBuilders.ForEach(f =>
            {
                progressReporter($"Comparing {f.Description}");
                // The inner Build takes shouldCancel before onException, the reverse of this
                // method's parameter order.
                f.Build(progressReporter, saveComparison, shouldCancel, onException, comparisonOptions);
            }
        );
    }
}
