/*
 * Base data for relations such as tables: name, schema, oid, owner, columns, tablespace, storage
 * parameters and comment. The parameterless constructor is marked for Newtonsoft.Json
 * deserialization.
 */
using Newtonsoft.Json;

namespace DatabaseObjects.Postgres
{
    public class Relation : IRelation
    {
        [JsonConstructor]
        public Relation() { }
        public string Owner { get; set; }
        public string SchemaName { get; set; }
        public List<IColumn> Columns { get; set; }
        public string Tablespace { get; set; }
        public List<IStorageParameter> StorageParameters { get; set; }

        public string Name { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
    }
}
