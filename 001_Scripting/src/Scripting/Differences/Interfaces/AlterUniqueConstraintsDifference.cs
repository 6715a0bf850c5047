/*
 * Describes changed unique constraints on one named object as a list to drop and a list to add,
 * both starting empty.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class AlterUniqueConstraintsDifference : DatabaseObjectName
    {
        public List<IUniqueConstraint> ConstraintsToDrop { get; set; } = new List<IUniqueConstraint>();
        public List<IUniqueConstraint> ConstraintsToAdd { get; set; } = new List<IUniqueConstraint>();
    }
}
