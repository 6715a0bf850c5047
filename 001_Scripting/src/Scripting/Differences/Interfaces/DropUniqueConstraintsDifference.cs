/*
 * Lists the unique constraints to drop from one named object, starting empty.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class DropUniqueConstraintsDifference : DatabaseObjectName
    {
        public List<IUniqueConstraint> ConstraintsToDrop { get; set; } = new List<IUniqueConstraint>();
    }
}
