/*
 * Lists, by name, the parent objects to drop for one named object.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class DropParentsDifference : DatabaseObjectName
    {
        public List<DatabaseObjectName> ParentsToDrop { get; set; } = new List<DatabaseObjectName>();
    }
}
