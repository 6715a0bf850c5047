using Catalogs;
using System.Collections.Generic;

namespace DatabaseObjects.Postgres
{
    public class MaterializedViewMaker
    {
        public IMaterializedView Create(Catalogs.V2.PgClassMaterializedView pgClassMView, IDictionary<Oid, List<ViewDependency>> viewDependencies)
        {
            MaterializedView imaterializedView = new MaterializedView();

            imaterializedView.Oid = pgClassMView.Oid.Value;
            imaterializedView.Name = pgClassMView.RelName;
            imaterializedView.SchemaName = pgClassMView.RelNamespace;
            imaterializedView.RawQuery = pgClassMView.ViewDefinition?.TrimEnd(';') ?? string.Empty;
            imaterializedView.Query = CheckExpressionNormalizer.NormalizeViewQuery(imaterializedView.RawQuery);
            imaterializedView.WithData = pgClassMView.RelIsPopulated;
            imaterializedView.Owner = pgClassMView.RelOwner;
            imaterializedView.Tablespace = pgClassMView.RelTablespace;
            imaterializedView.Comment = pgClassMView.Comment;

            SetDependencies(imaterializedView, viewDependencies);

            return imaterializedView;
        }

        private void SetDependencies(IMaterializedView view, IDictionary<Oid, List<ViewDependency>> viewDependencies)
        {
            view.ReferencedObjects = new List<ViewReferencedObject>();

            if (viewDependencies.ContainsKey(new Oid(((INameable)view).Oid)))
            {
                viewDependencies[new Oid(((INameable)view).Oid)].ForEach(d =>
                {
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
