/*
 * Holds one installed extension with its owner and namespace Oids, its schema name as text, and
 * version and relocatable flag.
 */
namespace Catalogs
{
    public struct PgExtension
    {
        public Oid Oid { get; set; }
        public string ExtName { get; set; }
        public Oid ExtOwner { get; set; }
        public Oid ExtNamespace { get; set; }
        public bool ExtRelocatable { get; set; }
        public string ExtVersion { get; set; }
        public string SchemaName { get; set; }
        /// <summary>
        /// ExtConfig and ExtCondition are separate arrays, and nothing here ties their lengths
        /// together.
        /// </summary>
        public Oid[] ExtConfig { get; set; }
        public string[] ExtCondition { get; set; }
    }
}
