/*
 * Extends the base cluster contract with a CurrentDatabase typed as this namespace's IDatabase.
 */
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Interfaces;

public interface ICluster:DatabaseObjects.ICluster
{
    IDatabase CurrentDatabase { get; }
}
