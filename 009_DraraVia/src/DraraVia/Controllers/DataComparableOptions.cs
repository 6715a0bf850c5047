using System.Collections.Generic;

namespace DraraVia.Controllers
{
    /// <summary>
    /// Payload for building the data-compare script against a stored draft.
    /// </summary>
    public class DataComparableOptions
    {
        /// <summary>
        /// Zero is a valid id, because DataDraftScriptService hands out 0 first.
        /// </summary>
        public int DraftId { get; set; }

        /// <summary>
        /// Ids of the comparison rows the user kept in scope.
        /// </summary>
        public List<int> IncludedComparables { get; set; }
    }
}
