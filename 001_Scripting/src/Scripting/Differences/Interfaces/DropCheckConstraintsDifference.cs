/*
 * Lists the check constraints to drop from one named object; the list starts empty.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class DropCheckConstraintsDifference : DatabaseObjectName
    {
        public List<ICheckConstraint> ConstraintsToDrop { get; set; } = new List<ICheckConstraint>();
    }
}
