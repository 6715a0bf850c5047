/*
 * Scriptable Postgres database object. It is built either from catalog rows, with the base class
 * doing the work, or by copying settings from a comparison-side database.
 */
using DatabaseObjects;
using DatabaseObjects.Postgres;

using Comparing.ComparableDatabaseObjects.Interfaces;
using Catalogs;

using Scripting.ScriptableDatabaseObjects.Interfaces;

namespace Scripting.ScriptableDatabaseObjects.Postgres
{
    public class Database : DatabaseObjects.Postgres.Database, Scripting.ScriptableDatabaseObjects.Interfaces.IDatabase
    {
        public Database(PgDatabase pgDatabase, PgCatalog catalog)
            : base(pgDatabase, catalog)
        {

        }

        /// <summary>
        /// Copies these nine settings from the comparable database; no other member is assigned on
        /// this path.
        /// </summary>
        public Database(Comparing.ComparableDatabaseObjects.Interfaces.IDatabase comparableDatabase)
        {
            this.AllowConnections = comparableDatabase.AllowConnections;
            this.ConnectionLimit = comparableDatabase.ConnectionLimit;
            this.Encoding = comparableDatabase.Encoding;
            this.IsTemplate = comparableDatabase.IsTemplate;
            this.LcCollate = comparableDatabase.LcCollate;
            this.LcCType = comparableDatabase.LcCType;
            this.Name = comparableDatabase.Name;
            this.Owner = comparableDatabase.Owner;
            this.Tablespace = comparableDatabase.Tablespace;
        }
    }
}
