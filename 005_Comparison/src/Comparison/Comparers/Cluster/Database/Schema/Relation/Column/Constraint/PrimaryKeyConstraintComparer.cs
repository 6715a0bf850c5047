/*
 * Primary key constraint comparer built on ComparisonPreparer, giving the base null and an empty
 * preparer array.
 */
using System;
using DatabaseObjects;
using Utils;

namespace Comparing.Comparer.Cluster.Database.Schema.Relation;

public class PrimaryKeyConstraintComparer : 
    Comparison.Comparers.ComparisonPreparer<IPrimaryKeyConstraint>
{
    public PrimaryKeyConstraintComparer() : base(
        null,
        Array.Empty<Comparison.IComparisonPreparer<IPrimaryKeyConstraint>>())
    {
    }
}
