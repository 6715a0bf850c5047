/*
 * Model of a sequence: its owner, data type, increment, bounds, start, cache size, cycle flag,
 * privileges and the column that owns it, if any.
 */
namespace DatabaseObjects.Postgres
{
    public class Sequence : DatabaseObjectName, ISequence
    {
        public string Owner { get; set; }
        public string DataType { get; set; }
        public long Increment { get; set; }
        public long MinValue { get; set; }
        public long MaxValue { get; set; }
        public long Start { get; set; }
        public long Cache { get; set; }
        public bool Cycle { get; set; }
        public List<ObjectAcl> Privileges { get; set; }
        public IColumnName OwnedByColumn { get; set; }
    }
}
