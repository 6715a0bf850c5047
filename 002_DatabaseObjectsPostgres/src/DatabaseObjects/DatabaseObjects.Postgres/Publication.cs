/*
 * Model of a publication: which change kinds it publishes, whether it covers all tables, its
 * owner, and the tables it names explicitly.
 */
namespace DatabaseObjects.Postgres
{
    public class Publication : DatabaseObjectName, IPublication
    {
        public bool AllTables { get; set; }
        public bool Insert { get; set; }
        public bool Update { get; set; }
        public bool Delete { get; set; }
        public bool Truncate { get; set; }
        public string Owner { get; set; }
        public List<DatabaseObjectName> IncludedTables { get; set; }
    }
}
