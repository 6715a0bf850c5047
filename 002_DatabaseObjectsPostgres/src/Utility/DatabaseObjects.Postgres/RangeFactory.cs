/*
 * Copies a PgRange row into a Range model; a rngsubdiff or rngcanonical shown as - means no
 * function in PostgreSQL and becomes an empty string.
 */
using Catalogs;
using System;

namespace DatabaseObjects.Postgres
{
    public static class RangeFactory
    {
        public static IRange Create(PgRange range) => new Range
        {
            SchemaName = range.NspName,
            Name = range.RangeName,
            SubType = range.SubTypeName,
            Collation = range.Collation,
            SubDiff = range.RngSubDiff == "-" ? "" : range.RngSubDiff,
            SubOpc = range.SubOperator,
            Canonical = range.RngCanonical == "-" ? "" : range.RngCanonical,
            Oid = range.RngTypId.Value
        };
    }
}
