/*
 * Describes a change to check constraints on one named object as a list to drop and a list to add,
 * both starting empty.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class AlterCheckConstraintsDifference : DatabaseObjectName
    {
        public List<ICheckConstraint> ConstraintsToDrop { get; set; } = new List<ICheckConstraint>();
        public List<ICheckConstraint> ConstraintsToAdd { get; set; } = new List<ICheckConstraint>();
    }
}
