/*
 * Access method record: an Oid, a name, a handler, a schema name and a one-character type code.
 */
using System.Data.Common;

namespace Catalogs
{
    public struct PgAm
    {
        public Oid Oid { get; set; }
        public string AmName { get; set; }
        public string AmHandler { get; set; }
        public string NspName { get; set; }
        public char AmType { get; set; }
    }
}
