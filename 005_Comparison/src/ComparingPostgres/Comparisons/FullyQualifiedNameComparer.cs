/*
 * Treats two objects as the same when both schema name and name match. Pairer uses it when given
 * no comparer, and the hash combines the same two fields so equal objects share a bucket.
 */
using DatabaseObjects;

namespace Comparison;

public class FullyQualifiedNameComparer<T> : IEqualityComparer<T>
    where T : INameable
{
    public bool Equals(T x, T y)
    {
        return Equals(x, null) && Equals(y, null)
                               || x.SchemaName == y.SchemaName
                               && x.Name == y.Name;
    }

    public int GetHashCode(T obj)
    {
        if (obj == null)
            return 0;

        return HashCode.Combine(obj.SchemaName, obj.Name);
    }
}
