/*
 * Exposes, for each named object, the columns whose nullability must change.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public interface IColumnsNullableDifference : INameable
    {
         List<ColumnNullableDifference> ColumnsToAlter { get; }
    }
}
