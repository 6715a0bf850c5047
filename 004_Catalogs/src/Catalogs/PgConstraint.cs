/*
 * Holds one constraint row as a mutable value type, with field names that follow the PostgreSQL
 * pg_constraint columns plus two resolved names for the referenced table. Assigning it copies the
 * fields, so editing a copy leaves the original unchanged.
 */
namespace Catalogs
{
    public struct PgConstraint
    {
        public Oid Oid { get; set; }
        public string ConName { get; set; }
        public Oid ConNamespace { get; set; }
        public string ConType { get; set; }
        public bool ConDeferrable { get; set; }
        public bool ConDeferred { get; set; }
        public bool ConValidated { get; set; }
        public Oid ConRelId { get; set; }
        public Oid ConTypId { get; set; }
        public Oid ConIndId { get; set; }
        /// <summary>
        /// ConFRelId has two text companions, ReferencedTableName and ReferencedTableSchema, which
        /// hold the referenced table's name and schema.
        /// </summary>
        public Oid ConFRelId { get; set; }
        public string ReferencedTableName { get; set; }
        public string ReferencedTableSchema { get; set; }
        public string ConFUpdType { get; set; }
        public string ConFDelType { get; set; }
        public string ConFMatchType { get; set; }
        public bool ConIsLocal { get; set; }
        public int ConInHCount { get; set; }
        public bool ConNoInherit { get; set; }
        /// <summary>
        /// ConKey and ConFKey are arrays, so a copied struct still shares the same array elements
        /// with the original.
        /// </summary>
        public short[] ConKey { get; set; }
        public short[] ConFKey { get; set; }
        public Oid[] ConPFeqOp { get; set; }
        public Oid[] ConPPeqOp { get; set; }
        public Oid[] ConFFeqOp { get; set; }
        public Oid[] ConExClOp { get; set; }
        public string ConBin { get; set; }
        public string ConSrc { get; set; }
        public string IndTablespace { get; set; }
    }
}
