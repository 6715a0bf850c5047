/*
 * Holds one index row; unlike every other type here it is a class, so instances are shared by
 * reference and a change made through one variable is seen through all.
 */
namespace Catalogs
{
    public class PgIndex
    {
        public Oid IndexRelId { get; set; }
        public Oid IndRelId { get; set; }
        public short IndnKeyAtts { get; set; }
        public bool IndIsUnique { get; set; }
        public bool IndIsPrimary { get; set; }
        public bool IndIsExclusion { get; set; }
        public bool IndImmediate { get; set; }
        public bool IndIsClustered { get; set; }
        /// <summary>
        /// IndKey and IndClass are each a single string rather than an array.
        /// </summary>
        public string IndKey { get; set; }
        public string IndClass { get; set; }
        public string IndExpr { get; set; }
        public string IndPred { get; set; }
        public bool IndIsConstraint { get; set; }
    }
}
