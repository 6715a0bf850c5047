/*
 * Counts any two non-null objects as equal, whatever their names. With Pairer, X [a, b] and Y [c]
 * give (a, c) and (b, default).
 */
using DatabaseObjects;

namespace Comparison;

public class TypeComparer<T> : IEqualityComparer<T> where T : INameable
{
    public bool Equals(T x, T y)
    {
        if(x == null && y == null)
            return true;
        
        if(x != null && y != null)
            return true;
        
        return false;
    }

    public int GetHashCode(T obj)
    {
        return obj != null ? 1 : 0;
    }
}
