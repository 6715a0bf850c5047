/*
 * Cast record that holds the source and target both as an Oid and as a type name, with function,
 * context and method as strings.
 */
using System.Data.Common;

namespace Catalogs
{
    public struct PgCast
    {
        public Oid Oid { get; set; }
        public Oid CastSource { get; set; }
        public string SourceTypeName { get; set; }
        public Oid CastTarget { get; set; }
        public string TargetTypeName { get; set; }
        public string CastFunc { get; set; }
        public string CastContext { get; set; }
        public string CastMethod { get; set; }
    }
}
