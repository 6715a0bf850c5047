/*
 * Maps a PgOperator catalog row to an Operator in a single object initializer. Function is always
 * set. Every other referenced type, operator or function becomes a DatabaseObjectName paired with
 * its schema only when the catalog name is non-null.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public static class OperatorFactory
    {
        public static IOperator Create(PgOperator pgOperator)
        {
            // A null catalog name stays null rather than becoming an empty name; for example,
            // OprLeft null and OprRight "integer" give a null LeftType and a RightType named
            // integer.
            return new Operator()
            {
                Oid = pgOperator.Oid.Value,
                SchemaName = pgOperator.OprNamespace,
                Name = pgOperator.OprName,
                Function = new DatabaseObjectName() { SchemaName = pgOperator.OprCodeNspName, Name = pgOperator.OprCode },
                LeftType = pgOperator.OprLeft == null ? null : new DatabaseObjectName() { SchemaName = pgOperator.OprLeftNspName, Name = pgOperator.OprLeft },
                RightType = pgOperator.OprRight == null ? null : new DatabaseObjectName() { SchemaName = pgOperator.OprRightNspName, Name = pgOperator.OprRight },
                Negator = pgOperator.OprNegate == null ? null : new DatabaseObjectName() { SchemaName = pgOperator.OprNegateNspName, Name = pgOperator.OprNegate },
                Commutator = pgOperator.OprCom == null ? null : new DatabaseObjectName() { SchemaName = pgOperator.OprComNspName, Name = pgOperator.OprCom },
                Restrict = pgOperator.OprRest == null ? null : new DatabaseObjectName() { SchemaName = pgOperator.OprRestNspName, Name = pgOperator.OprRest },
                Join = pgOperator.OprJoin == null ? null : new DatabaseObjectName() { SchemaName = pgOperator.OprJoinNspName, Name = pgOperator.OprJoin },
                Hashes = pgOperator.OprCanHash,
                Merges = pgOperator.OprCanMerge,
                Owner = pgOperator.OprOwner
            };
        }
    }
}
