/*
 * Role comparer whose base receives null and no nested IComparisonPreparer<IRole> instances.
 */
using System;
using Comparison.Comparers.Cluster.Database;
using DatabaseObjects;

namespace Comparison.Comparers.Cluster;

public class RoleComparer:ComparisonPreparer<IRole>
{
    public RoleComparer() : base(null, Array.Empty<IComparisonPreparer<IRole>>())
    {
    }

}
