/*
 * Holds both the old and the new primary key constraint of a named object whose key changed.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class AlterPrimaryKeyConstraintsDifference : DatabaseObjectName
    {
        public IPrimaryKeyConstraint NewConstraint { get; set; }

        public IPrimaryKeyConstraint OldConstraint { get; set; }

        public AlterPrimaryKeyConstraintsDifference()
        {
        }
    }
}
