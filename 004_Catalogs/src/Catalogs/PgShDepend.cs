/*
 * Records one shared dependency: the database Oid, the dependent object by class, id and sub-id,
 * the referenced object by class and id, and the type.
 */
namespace Catalogs
{
    public struct PgShDepend
    {
        public Oid DbId { get; set; }
        public Oid ClassId { get; set; }
        public Oid ObjId { get; set; }
        public int ObjSubId { get; set; }
        public Oid RefClassId { get; set; }
        public Oid RefObjId { get; set; }
        public string DepType { get; set; }
    }
}
