using Catalogs;

namespace DraraVia.Presentation
{
  // A database of a snapshot's cluster, as Cluster lists them (templates left out).
  public class Database
  {
    public Database(PgCatalog pgCatalog, PgDatabase pgDatabase)
    {
      Id = (int)pgDatabase.Oid.Value;
      Name = pgDatabase.DatName;
    }

    public int Id { get; }
    public string Name { get; }
  }
}
