using System.Collections;
using System.Reflection;
using Comparison;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

/// <summary>
/// Compares the properties that name other objects (the columns of a key or an index, the table of a policy, the
/// roles it applies to...), which the property comparers of the options leave out: each side is written as text,
/// names in their order, and a difference is added under the property's name when the texts differ.
/// </summary>
public class NamesComparer<T> : IComparisonPreparer<T> where T : INameable
{
    private readonly List<PropertyInfo> m_Properties;

    public NamesComparer(params string[] propertyNames)
    {
        var types = new[] { typeof(T) }.Concat(typeof(T).GetInterfaces()).ToList();
        m_Properties = propertyNames
            .Select(n => types.Select(t => t.GetProperty(n)).First(p => p != null))
            .ToList();
    }

    public void Prepare(global::Comparison.Comparison<T> comparison)
    {
        foreach (var property in m_Properties)
        {
            var xValue = comparison.X == null ? null : Describe(property.GetValue(comparison.X));
            var yValue = comparison.Y == null ? null : Describe(property.GetValue(comparison.Y));
            if (xValue == yValue)
                continue;

            comparison.Add(new Comparison.Difference.Difference<T>(comparison, property.Name)
            {
                XValue = xValue,
                YValue = yValue,
                Status = xValue == null ? DiffStatus.OnlyInY : yValue == null ? DiffStatus.OnlyInX : DiffStatus.Different
            });
        }
    }

    private static string Describe(object value)
    {
        switch (value)
        {
            case null:
                return null;
            case string text:
                return text;
            case IColumnName column:
                return (column.IsExpression ? column.Expression : column.Name)
                       + (string.IsNullOrEmpty(column.OperatorClassName) ? "" : " " + column.OperatorClassName)
                       + (column.IsDescending ? " DESC" : "")
                       + (column.NullsFirst ? " NULLS FIRST" : "");
            case INameable nameable:
                return string.IsNullOrEmpty(nameable.SchemaName) ? nameable.Name : nameable.SchemaName + "." + nameable.Name;
            case IEnumerable items:
                return string.Join(", ", items.Cast<object>().Select(Describe));
            default:
                return value.ToString();
        }
    }
}
