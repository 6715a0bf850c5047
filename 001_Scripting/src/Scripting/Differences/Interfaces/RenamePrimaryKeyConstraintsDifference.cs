/*
 * Holds the old and the new name of a primary key constraint on a named object.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class RenamePrimaryKeyConstraintsDifference : DatabaseObjectName
    {
        public string NewConstraintName { get; set; }
        public string OldConstraintName { get; set; }
    }
}
