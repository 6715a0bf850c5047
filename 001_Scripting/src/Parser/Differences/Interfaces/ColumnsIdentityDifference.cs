/*
 * Pairs a named object, inherited from DatabaseObjectName, with the full column models to alter
 * for identity.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class ColumnsIdentityDifference : DatabaseObjectName
    {
        public List<IColumn> ColumnsToAlter { get; set; }

        public ColumnsIdentityDifference()
        {
        }
    }
}
