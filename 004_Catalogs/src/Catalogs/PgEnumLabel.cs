/*
 * Holds one enum label with its enum type Oid and a float sort order value.
 */
using System.Reflection.Metadata;

namespace Catalogs
{
    public struct PgEnumLabel
    {
        public Oid Oid { get; set; }
        public Oid EnumTypId { get; set; }
        public float EnumSortOrder { get; set; }
        public string EnumLabel { get; set; }
    }
}
