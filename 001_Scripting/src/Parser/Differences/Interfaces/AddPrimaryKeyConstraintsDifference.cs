/*
 * Pairs an object name inherited from DatabaseObjectName with the primary key constraints to add
 * to it.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class AddPrimaryKeyConstraintsDifference : DatabaseObjectName
    {
        public List<IPrimaryKeyConstraint> ConstraintsToAdd { get; set; }

        public AddPrimaryKeyConstraintsDifference()
        {
        }
    }
}
