/*
 * Exposes, for each named object, the columns whose storage setting must change.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public interface IColumnsStorageDifference : INameable
    {
         List<ColumnStorageDifference> ColumnsToAlter { get; }
    }
}
