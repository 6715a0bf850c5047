/*
 * Holds a Postgres cast and builds one from a PgCast row, turning the catalog's single-letter
 * codes into enum values. Name is derived from the two type names, and SchemaName and Comment are
 * left unset.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class Cast : ICast
    {
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
        public string SourceType { get; set; }
        public string TargetType { get; set; }
        public string WithFunction { get; set; }
        public CastContext CastContextType { get; set; }
        public CastMethod CastMethodType { get; set; }
    }

    public static class CastFactory
    {
        public static ICast Create(PgCast pgCast)
        {
            // For source integer and target bigint, Name reads "integer AS bigint". A null or "-"
            // function gives an empty WithFunction. Context codes a and i map to Assignment and
            // Implicit, and any other code maps to Explicit. Method codes i and b map to InOut and
            // BinaryCoercible, and any other code maps to Function.
            return new Cast
            {
                Name = $"{pgCast.SourceTypeName} AS {pgCast.TargetTypeName}",
                Oid = pgCast.Oid.Value,
                SourceType = pgCast.SourceTypeName,
                TargetType = pgCast.TargetTypeName,
                // castfunc::regproc::text is "-" when the cast has no function
                WithFunction = pgCast.CastFunc == "-" ? string.Empty : pgCast.CastFunc ?? string.Empty,
                CastContextType = pgCast.CastContext switch
                {
                    "a" => CastContext.Assignment,
                    "i" => CastContext.Implicit,
                    _ => CastContext.Explicit
                },
                CastMethodType = pgCast.CastMethod switch
                {
                    "i" => CastMethod.InOut,
                    "b" => CastMethod.BinaryCoercible,
                    _ => CastMethod.Function
                }
            };
        }
    }
}
