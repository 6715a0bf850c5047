/*
 * Exposes, through a getter only, the columns to add to a named object.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public interface IAddColumnDifference:INameable
    {
        List<IColumn> ColumnsToAdd { get; }
    }
}
