using System.Collections.Generic;

namespace DraraVia.Controllers
{
    /// <summary>
    /// User input for a single table's data compare settings, including the
    /// per-side CSV source path, delimiter and header flag.
    /// </summary>
    public class DataObjectTableConfig
    {
        /// <summary>
        /// There is no initializer, so this list and the other column lists are null unless the
        /// caller sets them.
        /// </summary>
        public List<string> XKeyColumns { get; set; }

        /// <summary>
        /// This is the only Ignore flag that defaults to true. The other Ignore flags default to
        /// false.
        /// </summary>
        public bool IgnoreIdenticalRows { get; set; } = true;

        public List<string> YKeyColumns { get; set; }

        public List<string> ExcludeColumns { get; set; }

        public bool IgnoreNewRows { get; set; }

        public bool IgnoreDifferentRows { get; set; }

        public bool IgnoreDeletedRows { get; set; }

        /// <summary>
        /// Per-row X-side CSV source path.
        /// </summary>
        public string XCsvFilePath { get; set; }

        /// <summary>Per-row Y-side CSV source path.</summary>
        public string YCsvFilePath { get; set; }

        /// <summary>X-side delimiter — default <c>","</c> when the user hasn't changed it.</summary>
        public string XCsvDelimiter { get; set; } = ",";

        /// <summary>Y-side delimiter — default <c>","</c> when the user hasn't changed it.</summary>
        public string YCsvDelimiter { get; set; } = ",";

        /// <summary>X-side header row flag. Defaults to true.</summary>
        public bool XCsvHasHeader { get; set; } = true;

        /// <summary>Y-side header row flag. Defaults to true.</summary>
        public bool YCsvHasHeader { get; set; } = true;
    }
}
