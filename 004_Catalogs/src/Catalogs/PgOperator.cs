/*
 * Holds one operator with every reference kept as text rather than as an Oid: operand and result
 * types, commutator, negator, and the implementing, restriction and join functions.
 */
namespace Catalogs
{
    public struct PgOperator
    {
        public Oid Oid { get; set; }
        public string OprName { get; set; }
        public string OprNamespace { get; set; }
        public string OprOwner { get; set; }
        public string OprKind { get; set; }
        public bool OprCanMerge { get; set; }
        public bool OprCanHash { get; set; }
        public string OprLeft { get; set; }
        public string OprRight { get; set; }
        public string OprResult { get; set; }
        public string OprCom { get; set; }
        public string OprNegate { get; set; }
        public string OprCode { get; set; }
        public string OprRest { get; set; }
        public string OprJoin { get; set; }
        /// <summary>
        /// Each NspName field carries the schema name for the like-named field above; for example,
        /// OprCodeNspName goes with OprCode, so each reference has both parts available for a
        /// qualified name.
        /// </summary>
        public string OprCodeNspName { get; set; }
        public string OprLeftNspName { get; set; }
        public string OprRightNspName { get; set; }
        public string OprComNspName { get; set; }
        public string OprNegateNspName { get; set; }
        public string OprRestNspName { get; set; }
        public string OprJoinNspName { get; set; }
    }
}
