/*
 * Contract with one step, Prepare, that acts on a Comparison<T> of nameable items.
 */
using DatabaseObjects;

namespace Comparison;

public interface IComparisonPreparer<T>
    where T:INameable
{
    void Prepare(Comparison<T> comparison);
}
