/*
 * Model of a database operator, inheriting its name and oid from DatabaseObjectName. It holds the
 * implementing function, the operand types, the negator and commutator, the restrict and join
 * functions, the hash and merge flags, and the owner.
 */
namespace DatabaseObjects.Postgres
{
    public class Operator : DatabaseObjectName, IOperator
    {
        public IFunctionName Function { get; set; }
        public IDataTypeName LeftType { get; set; }
        public IDataTypeName RightType { get; set; }
        public IOperatorName Negator { get; set; }
        public IOperatorName Commutator { get; set; }
        public IFunctionName Restrict { get; set; }
        public IFunctionName Join { get; set; }
        public bool Hashes { get; set; }
        public bool Merges { get; set; }
        public string Owner { get; set; }
    }
}
