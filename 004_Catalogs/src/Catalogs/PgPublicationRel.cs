/*
 * Links a publication Oid to a relation Oid, with the relation's schema and name as text.
 */
namespace Catalogs
{
    public struct PgPublicationRel
    {
        public Oid PrPubId { get; set; }
        public Oid PrRelId { get; set; }
        public string RelNamespace { get; set; }
        public string RelName { get; set; }
    }
}
