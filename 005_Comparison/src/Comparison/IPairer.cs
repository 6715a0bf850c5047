/*
 * Pairs items of two nameable sequences into tuples, matched with a supplied equality comparer.
 */
using System;
using System.Collections.Generic;
using DatabaseObjects;

namespace Comparison;

public interface IPairer
{
    IEnumerable<Tuple<T, T>> Pair<T>(
        IEnumerable<T> x,
        IEnumerable<T> y,
        IEqualityComparer<T> equalityComparer)
        where T : INameable;

}
