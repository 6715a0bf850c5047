/*
 * Lists the foreign key constraints to drop from one named object, starting with an empty list.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class DropForeignKeyConstraintsDifference : DatabaseObjectName
    {
        public List<IForeignKeyConstraint> ConstraintsToDrop { get; set; } =new List<IForeignKeyConstraint>();
    }
}
