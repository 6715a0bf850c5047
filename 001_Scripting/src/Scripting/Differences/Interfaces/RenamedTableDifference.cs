/*
 * Records a table's old and new name and its old and new schema, alongside the inherited name
 * fields.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class RenamedTableDifference : DatabaseObjectName
    {
        public string NewName { get; set; }
        public string NewSchema { get; set; }
        public string OldName { get; set; }
        public string OldSchema { get; set; }
    }
}
