/*
 * Pairs one object from each side, X and Y, either possibly null, and derives a status from what
 * the pair contains. Prepare passes the comparison to each preparer in turn, and the preparers
 * fill the Differences and SubComparisons lists from the base class. Call Prepare before Status,
 * because Status keeps its first answer.
 */
using Newtonsoft.Json;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparison;

public class Comparison<T> : Comparison, INameable
    where T : INameable
{
    private DiffStatus m_DiffStatus;

    public Comparison(T x, T y)
    {
        X = x;
        Y = y;
    }

    public override DiffStatus Status()
    {
        // Null means not yet computed. A one-sided pair is settled by which side is null.
        if (m_DiffStatus == null)
        {
            if (X == null && Y != null)
                return m_DiffStatus = DiffStatus.OnlyInY;
            if (Y == null && X != null)
                return m_DiffStatus = DiffStatus.OnlyInX;
            m_DiffStatus = Identical() ? DiffStatus.Identical : DiffStatus.Different;
        }

        return m_DiffStatus;
    }

    private bool Identical()
    {
        // Empty lists count as identical, and a child's Status is computed here if it is not yet
        // cached.
        if (SubComparisons.All(comp => comp.Status() == DiffStatus.Identical))
        {
            return Differences.All(diff => diff.Status == DiffStatus.Identical);
        }

        return false;
    }


    [JsonIgnore] public override INameable XObject => X;

    [JsonIgnore] public override INameable YObject => Y;


    public T X { get; set; }
    public T Y { get; set; }

    public void Prepare(IEnumerable<IComparisonPreparer<T>> preparers)
    {
        foreach (var preparer in preparers)
            preparer.Prepare(this);
    }
}
