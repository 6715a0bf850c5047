/*
 * Exposes, for each named object, the columns whose data type maximum length must change.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public interface IColumnsDataTypeMaxLengthDifference : INameable
    {
         List<ColumnDataTypeMaxLengthDifference> ColumnsToAlterDataTypeMaxLength { get; }
    }
}
