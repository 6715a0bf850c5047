/*
 * Constraint column name comparer; its base receives null and no nested
 * IComparisonPreparer<IColumnName> instances.
 */
using System;
using DatabaseObjects;
using Utils;

namespace Comparing.Comparer.Cluster.Database.Schema.Relation;

public class ConstraintColumnsComparer : 
    Comparison.Comparers.ComparisonPreparer<IColumnName>
{
    public ConstraintColumnsComparer() : base(
        null,
        Array.Empty<Comparison.IComparisonPreparer<IColumnName>>())
    {
    }
}
