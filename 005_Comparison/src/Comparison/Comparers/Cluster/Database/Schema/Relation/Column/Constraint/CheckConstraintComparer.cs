/*
 * Check constraint comparer that passes its base null and an empty array of same-type preparers.
 */
using System;
using DatabaseObjects;
using Utils;

namespace Comparing.Comparer.Cluster.Database.Schema.Relation;

public class CheckConstraintsComparer : 
    Comparison.Comparers.ComparisonPreparer<ICheckConstraint>
{
    public CheckConstraintsComparer() : base(
        null,
        Array.Empty<Comparison.IComparisonPreparer<ICheckConstraint>>())
    {
    }
}
