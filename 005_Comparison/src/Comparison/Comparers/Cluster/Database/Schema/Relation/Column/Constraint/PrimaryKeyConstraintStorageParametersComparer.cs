/*
 * Storage parameter comparer for primary key constraints, giving its base null and an empty
 * IComparisonPreparer<IStorageParameter> array.
 */
using System;
using DatabaseObjects;
using Utils;

namespace Comparing.Comparer.Cluster.Database.Schema.Relation;

public class PrimaryKeyConstraintStorageParametersComparer : 
    Comparison.Comparers.ComparisonPreparer<IStorageParameter>
{
    public PrimaryKeyConstraintStorageParametersComparer() : base(
        null,
        Array.Empty<Comparison.IComparisonPreparer<IStorageParameter>>())
    {
    }
}
