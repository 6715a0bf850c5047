/*
 * Builds an IMaterializedView from a catalog row for a materialized view and a map of dependency
 * rows keyed by object oid. Create copies the scalar catalog fields and keeps the definition both
 * raw and normalized. It then calls SetDependencies, which must run after Oid is assigned because
 * the lookup is keyed by it.
 */
using Catalogs;
using System.Collections.Generic;

namespace DatabaseObjects.Postgres
{
    public class MaterializedViewMaker
    {
        public IMaterializedView Create(Catalogs.V2.PgClassMaterializedView pgClassMView, IDictionary<Oid, List<ViewDependency>> viewDependencies)
        {
            MaterializedView materializedView = new MaterializedView();

            materializedView.Oid = pgClassMView.Oid.Value;
            materializedView.Name = pgClassMView.RelName;
            materializedView.SchemaName = pgClassMView.RelNamespace;
            // TrimEnd removes every trailing semicolon, so "SELECT 1;;" becomes "SELECT 1", and a
            // null definition becomes an empty string rather than null.
            materializedView.RawQuery = pgClassMView.ViewDefinition?.TrimEnd(';') ?? string.Empty;
            materializedView.Query = CheckExpressionNormalizer.NormalizeViewQuery(materializedView.RawQuery);
            materializedView.WithData = pgClassMView.RelIsPopulated;
            materializedView.Owner = pgClassMView.RelOwner;
            materializedView.Tablespace = pgClassMView.RelTablespace;
            materializedView.Comment = pgClassMView.Comment;

            SetDependencies(materializedView, viewDependencies);

            return materializedView;
        }

        private void SetDependencies(IMaterializedView view, IDictionary<Oid, List<ViewDependency>> viewDependencies)
        {
            // The list is always created, so a view with no entry in the map ends up with an empty
            // list, not null.
            view.ReferencedObjects = new List<ViewReferencedObject>();

            if (viewDependencies.ContainsKey(new Oid(((INameable)view).Oid)))
            {
                viewDependencies[new Oid(((INameable)view).Oid)].ForEach(d =>
                {
                    // Any depkind other than "v", "m" or "f" is treated as a table; for example,
                    // "m" yields MView and "x" yields Table.
                    ReferencedObjectType type = ReferencedObjectType.Table;

                    if (d.depkind == "v")
                        type = ReferencedObjectType.View;
                    else if (d.depkind == "m")
                        type = ReferencedObjectType.MView;
                    else if (d.depkind == "f")
                        type = ReferencedObjectType.Function;

                    view.ReferencedObjects.Add(new ViewReferencedObject
                    {
                        ReferencedObjectType = type,
                        ReferencedObject = new DatabaseObjectName
                        {
                            SchemaName = d.depnspname,
                            Name = d.depname
                        }
                    });
                });
            }
        }
    }
}
