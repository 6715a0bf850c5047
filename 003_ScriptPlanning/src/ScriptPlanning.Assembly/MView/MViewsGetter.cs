/*
 * Builds one deferred creator per materialized view in the catalog, tagged with the view's
 * namespace and name, and narrows the list to the requested schemas when any are given. Each
 * creator's delegate calls one shared maker with the view row and the catalog's view dependencies,
 * so views are built only when a creator runs its delegate.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning
{
    public static class MViewsGetter
    {
        /// <summary>
        /// A null, empty or whitespace schema name becomes an empty list, which the main overload
        /// treats as no filter.
        /// </summary>
        public static List<DatabaseObjectCreator<IMaterializedView>> GetMViews(PgCatalog catalog, string? schemaName = null)
            => GetMViews(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<IMaterializedView>> GetMViews(PgCatalog catalog, List<string>? schemaNames = null)
        {
            var mviews = new List<DatabaseObjectCreator<IMaterializedView>>();
            var matViewMaker = new MaterializedViewMaker();
            foreach (var pgMaterializedView in catalog.PgClassMaterializedViews)
            {
                mviews.Add(new DatabaseObjectCreator<IMaterializedView>(() =>
                {
                    return matViewMaker.Create(pgMaterializedView.Value, catalog.ViewDependencies);
                })
                {
                    SchemaName = pgMaterializedView.Value.RelNamespace,
                    Name = pgMaterializedView.Value.RelName,
                });
            }

            // A null or empty list keeps every view; otherwise a view is kept only when its
            // SchemaName equals one of the given names exactly.
            return schemaNames?.Count > 0 ? mviews.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : mviews;
        }
    }
}
