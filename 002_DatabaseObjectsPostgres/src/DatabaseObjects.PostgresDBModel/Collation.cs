/*
 * Plain data holder for one collation, carrying its identity, owner, locale settings and provider
 * as settable properties.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class Collation : ICollation, INameable
    {
        public string Name{get; set;}
        public string SchemaName{get; set;}
        public string Comment{get; set;}
        public string LcCollate  {get; set;}
        public string LcCType  {get; set;}
        /// <summary>
        /// Holds the provider as an enum rather than a catalog character code; CollationFactory
        /// does the translation.
        /// </summary>
        public CollationProvider CollationProviderValue {get; set;}
        public string Owner {get; set; }
        public uint Oid { get; set; }
    }
}
