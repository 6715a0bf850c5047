/*
 * Gives read and write access to a list of foreign key constraints to add.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public interface IConstraintsToAdd
    {
        List<IForeignKeyConstraint> ConstraintsToAdd { get; set; }
    }
}
