/*
 * Nameable trigger contract with four flags: Enabled, Replica, Always and Origin.
 */
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Interfaces;

public interface ITableTrigger:INameable
{
    bool Enabled { get; }

    bool Replica { get; }

    bool Always { get; }

    bool Origin { get; }
}
