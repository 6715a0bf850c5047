/*
 * Exposes, for each named object, the columns whose data type must change.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public interface IColumnsDataTypeDifference : INameable
    {
         List<ColumnDataTypeDifference> ColumnsToAlterDataType { get; }
    }
}
