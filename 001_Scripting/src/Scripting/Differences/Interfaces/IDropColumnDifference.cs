/*
 * Exposes, through a getter only, the columns to drop from a named object.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public interface IDropColumnDifference:INameable
    {
        List<IColumn> ColumnsToDrop { get; }
    }
}
