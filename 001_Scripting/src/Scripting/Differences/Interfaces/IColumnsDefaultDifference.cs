/*
 * Exposes, for each named object, the columns whose default value must change.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public interface IColumnsDefaultDifference : INameable
    {
         List<ColumnDefaultDifference> ColumnsToAlterDefault { get; }
    }
}
