/*
 * Declares storing a list of data comparables as a draft and reading it back by id.
 */
using DataCompare;

namespace DraraVia.Controllers;

public interface IDraftDataCompareOptionsService
{
    public List<DataComparable> GetDraft(int draftId);
    public int AddDraft(List<DataComparable> draft);
}
