/*
 * Creates a Sequence from a sequence catalog row. It takes the oid from SeqRelId, the data type
 * via DataType.GetDataTypeCommonName and the privileges from the relation ACL.
 */
using Catalogs.V2;

namespace DatabaseObjects.Postgres
{
    public static class SequenceFactory
    {
        public static ISequence Create(PgSequence pgSequence)
        {
            // OwnedByColumn is always null from this factory, which does nothing to find out which
            // column owns the sequence.
            return new Sequence()
            {
                Owner = pgSequence.RelOwner,
                Name = pgSequence.RelName,
                SchemaName = pgSequence.RelNamespace,
                Oid = pgSequence.SeqRelId.Value,
                DataType = DataType.GetDataTypeCommonName(pgSequence.SeqType),
                Increment = pgSequence.SeqIncrement,
                MinValue = pgSequence.SeqMin,
                MaxValue = pgSequence.SeqMax,
                Start = pgSequence.SeqStart,
                Cache = pgSequence.SeqCache,
                Cycle = pgSequence.SeqCycle,
                Privileges = FactoryUtils.CreatePrivileges(pgSequence.RelAcl),
                OwnedByColumn = null
            };
        }
    }
}
