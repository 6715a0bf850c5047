using System.Text;

namespace Catalogs
{
    /// <summary>
    /// Catalog tracking collations (locale information)
    /// </summary>
    public struct PgCollation
    {
        /// <summary>
        ///  Row identifier
        /// </summary>
        public Oid Oid { get; set; }

        /// <summary>
        /// Collation name (unique per namespace and encoding)
        /// </summary>
        public string CollName { get; set; }

        /// <summary>
        /// The OID of the namespace that contains this collation
        /// </summary>
        public Oid CollNamespace { get; set; }

        /// <summary>
        /// Owner of the collation
        /// </summary>
        public Oid CollOwner { get; set; }

        /// <summary>
        /// Encoding in which the collation is applicable, or -1 if it works for any encoding.
        /// </summary>
        public int CollEncoding { get; set; }

        /// <summary>
        /// LC_COLLATE for this collation object.
        /// </summary>
        public string CollCollate { get; set; }

        /// <summary>
        /// LC_CTYPE for this collation object.
        /// </summary>
        public string CollCType { get; set; }


        /// <summary>
        /// Provider of the collation: d = database default, c = libc, i = icu
        /// </summary>
        public char CollProvider { get; set; }

        /// <summary>
        /// Holds text alongside the Oid field CollOwner. Nothing in this struct keeps the two in
        /// step.
        /// </summary>
        public string Owner { get; set; }
        /// <summary>
        /// Holds text alongside CollNamespace. Nothing here ties it to that Oid.
        /// </summary>
        public string SchemaName { get; set; }
    }
}
