/*
 * Primary key constraints comparer that supplies null and an empty preparer array to
 * ComparisonPreparer.
 */
using System;
using DatabaseObjects;

namespace Comparison.Comparers.Cluster.Database.Schema.Relation.Column;

public class PrimaryKeyConstraintsComparer : ComparisonPreparer<IPrimaryKeyConstraint>
{
    public PrimaryKeyConstraintsComparer() : 
        base(null, 
            Array.Empty<IComparisonPreparer<IPrimaryKeyConstraint>>())
    {
    }
}
