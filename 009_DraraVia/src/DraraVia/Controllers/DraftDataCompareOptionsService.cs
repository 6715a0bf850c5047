/*
 * Holds lists of data comparables in static memory under sequential integer ids, so a caller can
 * store a draft with AddDraft and later fetch it with GetDraft.
 */
using System.Collections.Concurrent;
using DataCompare;

namespace DraraVia.Controllers;

public class DraftDataCompareOptionsService : IDraftDataCompareOptionsService
{
    private static int m_LastId = -1;

    private static readonly ConcurrentDictionary<int, List<DataComparable>> m_Drafts = new();

    public int AddDraft(List<DataComparable> dataComparables)
    {
        var id = Interlocked.Increment(ref m_LastId);
        m_Drafts[id] = dataComparables;
        return id;
    }

    public List<DataComparable> GetDraft(int draftId)
    {
        return m_Drafts[draftId];
    }
}
