/*
 * Extends a named database object with the name of its table.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class ColumnCommentDifference : DatabaseObjectName
    {
        public string TableName { get; set; }
    }
}
