/*
 * Holds one text search dictionary with namespace, owner and template Oids and its init options as
 * a single string.
 */
namespace Catalogs
{
    public struct PgTsDict
    {
        public Oid Oid { get; set; }
        public string DictName { get; set; }
        public Oid DictNamespace { get; set; }
        public Oid DictOwner { get; set; }
        public Oid DictTemplate { get; set; }
        public string DictInitOption { get; set; }
    }
}
