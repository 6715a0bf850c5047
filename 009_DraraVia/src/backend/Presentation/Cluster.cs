/*
 * Exposes a catalog as deferred queries over non-template databases, each wrapped with the
 * catalog, and roles mapped to name and integer id.
 */
using Catalogs;
using System.Collections.Generic;
using System.Linq;

namespace DraraVia.Presentation
{
    public class Cluster
    {
        public Cluster(PgCatalog pgCatalog)
        {
            Databases = pgCatalog.PgDatabases.Where(d => d.Value.DatIsTemplate == false).Select(d => new Database(pgCatalog, d.Value));
            Roles = pgCatalog.PgRoles.Select(r => new Role() { Name = r.Value.RolName, Id = (int)r.Key.Value });
        }
        public IEnumerable<Database> Databases { get; }
        public IEnumerable<Role> Roles { get; }
    }
}
