/*
 * Carries a single field, the object Oid.
 */
namespace Catalogs
{
    public struct PgShSecLabel
    {
        public Oid ObjOid { get; set; }

    }
}
