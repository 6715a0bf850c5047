/*
 * Abstract node of the comparison tree. It holds the differences and child comparisons for one
 * pair and derives Name and SchemaName from the X and Y objects, which subclasses supply.
 * Enumerating a node yields the node itself and then its direct children, one level only.
 */
using System.Collections;
using Comparing.ComparableDatabaseObjects.Interfaces;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparison;

public abstract class Comparison: INameable, IEnumerable<Comparison>
{
    /// <summary>
    /// Taken from X, else Y, else empty; the setter discards the value.
    /// </summary>
    public string Name
    {
        get => XObject?.Name ?? YObject?.Name ?? string.Empty;
        set => _ = 1;
    }

    public uint Oid { get; set; }

    public string SchemaName
    {
        // Example: public and empty gives public; a and b gives a b, X first; equal names give
        // that name.
        get
        {
            if (string.IsNullOrEmpty(XObject?.SchemaName) && string.IsNullOrEmpty(YObject?.SchemaName))
                return string.Empty;
            if (XObject?.SchemaName == YObject?.SchemaName)
                return XObject?.SchemaName;
            if (string.IsNullOrEmpty(XObject?.SchemaName) && !string.IsNullOrEmpty(YObject?.SchemaName))
                return YObject?.SchemaName;
            if (!string.IsNullOrEmpty(XObject?.SchemaName) && string.IsNullOrEmpty(YObject?.SchemaName))
                return XObject?.SchemaName;
            return XObject.SchemaName + " " + YObject.SchemaName;
        }
        set => _ = 1;
    }

    public string Comment { get; set; }

    public ComparisonObjectType ComparisonObjectType { get; set; }
    /// <summary>
    /// Get-only lists created once; callers add through Add or through the list itself.
    /// </summary>
    public IList<IDifference> Differences { get; } = new List<IDifference>();


    public IList<Comparison> SubComparisons { get; } = new List<Comparison>();

    public void Add(IDifference difference)
    {
        Differences.Add(difference);
    }

    public void Add(Comparison subComparison)
    {
        SubComparisons.Add(subComparison);
    }

    public abstract DiffStatus Status();

    public abstract INameable XObject { get; }
    public abstract INameable YObject { get; }

    /// <summary>
    /// Grandchildren are not yielded; walk each child to go deeper.
    /// </summary>
    public IEnumerator<Comparison> GetEnumerator()
    {
        yield return this;
        foreach (var subComparison in SubComparisons)
            yield return subComparison;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        yield return this;
        foreach (var subComparison in SubComparisons)
            yield return subComparison;
    }
}
