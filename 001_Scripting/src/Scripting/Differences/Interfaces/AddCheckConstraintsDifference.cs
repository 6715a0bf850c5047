/*
 * Holds the check constraints to add to one named database object, in a list that starts empty.
 */
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class AddCheckConstraintsDifference : DatabaseObjects.DatabaseObjectName
    {
        public List<DatabaseObjects.ICheckConstraint> ConstraintsToAdd { get; set; } = new List<DatabaseObjects.ICheckConstraint>();
    }
}
