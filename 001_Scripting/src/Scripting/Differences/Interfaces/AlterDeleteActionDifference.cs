/*
 * Pairs foreign key constraints to drop with ones to add for one named object; through
 * IConstraintsToAdd, code can reach the add list alone.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class  AlterDeleteActionDifference : DatabaseObjectName, IConstraintsToAdd
    {
        public List<IForeignKeyConstraint> ConstraintsToDrop { get; set; } = new List<IForeignKeyConstraint>();
        public List<IForeignKeyConstraint> ConstraintsToAdd { get; set; } = new List<IForeignKeyConstraint>();
    }
}
