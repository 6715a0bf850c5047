/*
 * Internal data holder for a schema, exposed through ISchema, with its owner, comment, oid and
 * access privileges.
 */
namespace DatabaseObjects.Postgres
{
    internal class Schema : ISchema
    {
        public Schema() { }
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public string Owner { get; set; }
        public string Comment { get; set; }
        public uint Oid { get; set; }
        public List<ObjectAcl> Privileges { get; set; }
    }
}
