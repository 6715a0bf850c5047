/*
 * Matches two lists of objects into pairs through an equality comparer, defaulting to schema plus
 * name. Output comes lazily: matched pairs in X order, then X objects with no partner, then
 * leftover Y objects, each with default on the missing side.
 */
using System.Collections.Concurrent;
using DatabaseObjects;

namespace Comparison;

public class Pairer : IPairer
{
    public IEnumerable<Tuple<T, T>> Pair<T>(IEnumerable<T> pairablesX, IEnumerable<T> pairablesY, IEqualityComparer<T> equalityComparer = null)
        where T : INameable
    {
        // Null inputs count as empty.
        List<T> noNullX = (pairablesX ?? Enumerable.Empty<T>()).ToList();
        List<T> noNullY = (pairablesY ?? Enumerable.Empty<T>()).ToList();

        equalityComparer = equalityComparer ?? new FullyQualifiedNameComparer<T>();

        // Y objects with equal keys queue up, so duplicates pair first-in-first-out: two Y and
        // three X under one key give two pairs and one X-only entry.
        Dictionary<T, Queue<T>> yByKey = new(equalityComparer);

        foreach (var y in noNullY)
        {
            if (!yByKey.TryGetValue(y, out var queue))
            {
                queue = new Queue<T>();
                yByKey.Add(y, queue);
            }
            queue.Enqueue(y);
        }

        var onlyInX = new List<T>();
        
        foreach (var x in noNullX)
        {
            if (yByKey.TryGetValue(x, out var q) && q.Count > 0)
                yield return new Tuple<T, T>(x, q.Dequeue());
            else
                onlyInX.Add(x);
        }

        foreach (var x in onlyInX)
            yield return new Tuple<T, T>(x, default);
        
        foreach (var queue in yByKey.Values)
        {
            while (queue.Count > 0)
            {
                yield return new Tuple<T, T>(default, queue.Dequeue());
            }
        }
        
    }
}
