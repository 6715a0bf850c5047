/*
 * Has the same fields as PgInheritance, here for foreign tables: child and parent Oids, the
 * parent's name and schema, and a sequence number.
 */
namespace Catalogs
{
    public struct PgForeignTableInheritance
    {
        public Oid InhRelId { get; set; }
        public Oid InhParent { get; set; }
        public string ParentName { get; set; }
        public string ParentSchemaName { get; set; }
        public int InhSeqNo { get; set; }
    }
}
