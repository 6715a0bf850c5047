/*
 * Names the database to alter and the name of its new tablespace.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public interface IDatabaseTablespaceDifference : INameable
    {
        string NewTablespaceName { get; }
        string DatabaseToAlter { get; }
    }
}
