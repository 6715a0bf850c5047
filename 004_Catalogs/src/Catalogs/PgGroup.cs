/*
 * Holds a group name, its id, and the member ids as an Oid array.
 */
namespace Catalogs
{
    public struct PgGroup
    {
        public string GroName { get; set; }
        public Oid GroSysId { get; set; }
        public Oid[] GroList { get; set; }
    }
}
