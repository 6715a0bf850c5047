/*
 * Satisfies the preparer contract for cluster comparisons: the constructor accepts a sequence of
 * cluster preparers, and Prepare receives the comparison.
 */
using Comparing.ComparableDatabaseObjects.Interfaces;

namespace Comparison.Comparers;

public class ClusterComparer : IComparisonPreparer<ICluster>
{
    public ClusterComparer(IEnumerable<IComparisonPreparer<ICluster>> Comparers = null)
    {
    }
 
    public void Prepare(Comparison<ICluster> comparison)
    {
    }
}
