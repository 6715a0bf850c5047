/*
 * Pairs an object name inherited from DatabaseObjectName with the unique constraints to add to it.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class AddUniqueConstraintsDifference : DatabaseObjectName
    {
        public List<IUniqueConstraint> ConstraintsToAdd { get; set; }

        public AddUniqueConstraintsDifference()
        {
        }
    }
}
