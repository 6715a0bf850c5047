/*
 * Pairs a named object, inherited from DatabaseObjectName, with the full column models to alter
 * for serial.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class ColumnsSerialDifference : DatabaseObjectName
    {
        public List<IColumn> ColumnsToAlter { get; set; }

        public ColumnsSerialDifference()
        {
        }
    }
}
