/*
 * Describes a table whose oids setting changed. The class carries its own name, schema, oid and
 * comment, plus the new WithOids flag, through ITableOidsDifference.
 */
namespace Scripting.Differences.Interfaces
{
    public class TableOidsDifference : ITableOidsDifference
    {
        public string Name { get; set; }

        public string SchemaName { get; set; }

        public uint Oid { get; set; }

        public bool WithOids { get; set; }

        public string Comment { get; set; }

        public TableOidsDifference()
        {
        }
    }
}
