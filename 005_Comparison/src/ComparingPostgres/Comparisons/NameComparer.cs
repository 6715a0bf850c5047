/*
 * Matches on Name alone, so objects with the same name in different schemas pair up; a null object
 * or name hashes to 0.
 */
using DatabaseObjects;

namespace Comparison;

public class NameComparer<T> : IEqualityComparer<T> where T : INameable
{
    public bool Equals(T x, T y)
    {
        return Equals(x, null) && Equals(y, null)
                               || x.Name == y.Name;
    }

    public int GetHashCode(T obj)
    {
        if (obj == null || obj.Name == null)
            return 0;

        return obj.Name.GetHashCode();
    }
}
