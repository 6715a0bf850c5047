/*
 * Lists the parent objects to add to a named object; the class implements INameable itself and
 * carries its own name, schema, oid and comment.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class AddParentsDifference : INameable
    {
        public string Name { get; set; }

        public string SchemaName { get; set; }

        public uint Oid { get; set; }

        public string Comment { get; set; }

        public List<DatabaseObjectName> ParentsToAdd { get; set; }

        public AddParentsDifference()
        {
        }
    }
}
