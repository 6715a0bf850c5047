/*
 * Scriptable check constraint built from a pg_constraint row, with all the work done by the base
 * class.
 */
using Catalogs;
using Scripting.ScriptableDatabaseObjects.Interfaces;

namespace Scripting.ScriptableDatabaseObjects.Postgres
{
    public class CheckConstraint : DatabaseObjects.Postgres.CheckConstraint, ICheckConstraint
    {
        public CheckConstraint(PgConstraint value)
            : base (value)
        {

        }
    }
}
