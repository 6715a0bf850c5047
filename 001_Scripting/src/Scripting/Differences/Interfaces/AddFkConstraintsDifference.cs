/*
 * Lists the foreign key constraints to add to one named object; the list starts empty.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class AddFkConstraintsDifference : DatabaseObjectName, IConstraintsToAdd
    {
        public List<IForeignKeyConstraint> ConstraintsToAdd { get; set; } = new List<IForeignKeyConstraint>();
    }
}
