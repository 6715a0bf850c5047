/*
 * Builds an IView from a view row in the newer catalog shape, where owner and schema already
 * arrive as names, so no role or namespace lookup is needed. CreateView takes the dependency and
 * attribute maps as separate dictionaries keyed by oid. It fills the basic fields and derives the
 * normalized Query from the cleaned RawQuery. It then runs the same three steps as ViewFactory
 * (check option, security barrier and dependencies), each writing onto the one View.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;

namespace DatabaseObjects.Postgres
{
    /// <summary>
    /// Creates an IView from a PgClassView
    /// </summary>
    public class ViewMaker
    {
        public IView CreateView(Catalogs.V2.PgClassView pgClassView
            , IDictionary<Oid, List<ViewDependency>> viewDependencies
            , IDictionary<Oid, List<Catalogs.V2.PgViewAttribute>> pgViewAttributes)
        {
            // TrimEnd removes every trailing semicolon, e.g. SELECT 1;; becomes SELECT 1, but it
            // stops at any whitespace that follows one. A null definition becomes an empty string.
            View view = new View
            {
                Oid = pgClassView.Oid.Value,
                Name = pgClassView.RelName,
                Owner = pgClassView.RelOwner,
                SchemaName = pgClassView.RelNamespace,
                RawQuery = pgClassView.ViewDefinition?.TrimEnd(';') ?? string.Empty,
                Comment = pgClassView.Comment ?? string.Empty,
                Privileges = FactoryUtils.CreatePrivileges(pgClassView.RelAcl),
            };
            // Must run after RawQuery is set in the initializer, because Query is derived from the
            // trimmed text, not from the raw definition.
            view.Query = CheckExpressionNormalizer.NormalizeViewQuery(view.RawQuery);

            // The dictionary indexer throws KeyNotFoundException when no attribute list exists for
            // this oid. The list is used in the order given, without the dropped-column filter or
            // sorting that ViewFactory applies.
            var viewAttributes = pgViewAttributes[pgClassView.Oid];
            view.Columns = viewAttributes
                .Select(a => ColumnMaker.CreateViewColumn(new Column(), a)
                ).ToList<IColumn>();

            //set check option
            this.SetCheckOptionType(view, pgClassView);

            //set security barrier
            this.SetSecurityBarrier(view, pgClassView);

            //dependencies
            this.SetDependencies(view, viewDependencies);

            return view;
        }

        private void SetDependencies(IView view,
            IDictionary<Oid, List<ViewDependency>> viewDependencies)
        {
            view.ReferencedObjects = new List<ViewReferencedObject>();

            if (viewDependencies.ContainsKey(new Oid(view.Oid)))
            {
                viewDependencies[new Oid(view.Oid)]
                    .ForEach(d =>
                    {
                        // Same mapping as ViewFactory, plus f for functions; every other code
                        // falls back to Table.
                        var refObjType = ReferencedObjectType.Table;

                        if (d.depkind == "v")
                        {
                            refObjType = ReferencedObjectType.View;
                        }
                        else if (d.depkind == "m")
                        {
                            refObjType = ReferencedObjectType.MView;
                        }
                        else if (d.depkind == "f")
                        {
                            refObjType = ReferencedObjectType.Function;
                        }

                        view.ReferencedObjects.Add(new ViewReferencedObject
                        {
                            ReferencedObjectType = refObjType,
                            ReferencedObject = new DatabaseObjectName
                            {
                                SchemaName = d.depnspname,
                                Name = d.depname,
                            },
                        });
                    });
            }
        }

        private void SetSecurityBarrier(IView view, Catalogs.V2.PgClassView pgClass)
        {
            // Parsing matches ViewFactory: missing RelOptions or no security_barrier entry leaves
            // SecurityBarrier unchanged. ViewFactory.IsTrue decides the boolean, so both paths
            // accept the same spellings, such as on or yes.
            var securityBarrierSetting = pgClass.RelOptions?
                .Select(o =>
                {
                    var s = o.Split('=');
                    return new
                    {
                        Name = s.First(),
                        Value = s.Last(),
                    };
                })
                .FirstOrDefault(o => o.Name == "security_barrier");

            if (securityBarrierSetting != null)
            {
                view.SecurityBarrier = ViewFactory.IsTrue(securityBarrierSetting.Value);
            }
        }

        private void SetCheckOptionType(IView view, Catalogs.V2.PgClassView pgClass)
        {
            var checkOptionSeting = pgClass.RelOptions?
                .Select(o =>
                {
                    var s = o.Split('=');
                    return new
                    {
                        Name = s.First(),
                        Value = s.Last(),
                    };
                })
                .FirstOrDefault(o => o.Name == "check_option");

            if (checkOptionSeting != null)
            {
                // Only the exact lowercase value cascaded maps to Cascaded; any other value,
                // including local, maps to Local.
                view.CheckOptionType = checkOptionSeting.Value == "cascaded"
                    ? ViewCheckOption.Cascaded
                    : ViewCheckOption.Local;
            }
        }
    }
}
