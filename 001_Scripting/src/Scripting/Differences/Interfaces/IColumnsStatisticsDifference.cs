/*
 * Exposes, for each named object, the columns whose statistics setting must change.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public interface IColumnsStatisticsDifference : INameable
    {
         List<ColumnStatisticsDifference> ColumnsToAlter { get; }
    }
}
