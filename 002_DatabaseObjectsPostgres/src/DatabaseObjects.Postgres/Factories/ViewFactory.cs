/*
 * Turns one PostgreSQL view row from a loaded catalog into an IView. CreateView fills the basic
 * fields and resolves owner and schema names through the catalog's role and namespace lookups. It
 * builds the columns from the view's attributes. It then runs three helpers that each read one
 * more source and write onto the same View: two parse the name=value strings in RelOptions, and
 * SetDependencies maps the catalog's dependency rows for the view's oid.
 */
using Catalogs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseObjects.Postgres
{
    public class ViewFactory
    {
        public IView CreateView(PgCatalog catalog, PgClass pgClass)
        {
            // Query and RawQuery both receive the unmodified definition text, and a null Comment
            // becomes an empty string.
            View view = new View
            {
                Oid = pgClass.Oid.Value,
                Name = pgClass.RelName,
                Owner = catalog.PgRoles[pgClass.RelOwner].RolName,
                SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName,
                Query = pgClass.ViewDefinition,
                RawQuery = pgClass.ViewDefinition,
                Comment = pgClass.Comment ?? string.Empty,
                Privileges = FactoryUtils.CreatePrivileges(pgClass.RelAcl),
            };
            // Dropped columns keep their slot in the attribute list, so they are filtered out.
            // Ordering by AttNum restores the declared column order, e.g. attnums 1 and 3 after
            // column 2 was dropped.
            IOrderedEnumerable<PgAttribute> sortedColumnAttributes = catalog.PgAttributes[pgClass.Oid]
                .Where(a => a.AttIsDropped == false)
                .OrderBy(a => a.AttNum);
            view.Columns = sortedColumnAttributes
                .Select(a => ColumnFactory.CreateViewColumn(new Column(), catalog, pgClass, a))
                .ToList<IColumn>();

            //set check option
            SetCheckOptionType(view, pgClass);

            //set security barrier
            SetSecurityBarrier(view, pgClass);

            //dependencies
            SetDependencies(view, catalog);

            return view;
        }

        private void SetDependencies(IView view
            , PgCatalog pgCatalog)
        {
            // Assigned before the lookup so that a view with no dependency entry still ends with
            // an empty, non-null list.
            view.ReferencedObjects = new List<ViewReferencedObject>();

            if (pgCatalog.ViewDependencies.ContainsKey(new Oid(view.Oid)))
            {
                pgCatalog.ViewDependencies[new Oid(view.Oid)]
                    .ForEach(d =>
                    {
                        // Any depkind other than v or m, including unknown codes, is recorded as a
                        // table.
                        var refObjType = ReferencedObjectType.Table;

                        if (d.depkind == "v")
                        {
                            refObjType = ReferencedObjectType.View;
                        }
                        else if (d.depkind == "m")
                        {
                            refObjType = ReferencedObjectType.MView;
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

        private void SetSecurityBarrier(IView view, PgClass pgClass)
        {
            // If RelOptions is null the chain yields null, and SecurityBarrier keeps whatever
            // value the View was created with. Each option is split on '=', e.g.
            // security_barrier=on gives Name security_barrier and Value on; a string without '='
            // gives the same text as both.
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
                view.SecurityBarrier = IsTrue(securityBarrierSetting.Value);
            }
        }

        // A boolean reloption as PostgreSQL stores it: written as given (on, yes, 1, a prefix of true, ...).
        internal static bool IsTrue(string value) =>
            new[] { "true", "tru", "tr", "t", "on", "1", "yes", "ye", "y" }.Contains(value.Trim(), StringComparer.OrdinalIgnoreCase);

        private void SetCheckOptionType(IView view, PgClass pgClass)
        {
            // Only a value of exactly cascaded, compared case-sensitively, gives Cascaded; any
            // other value such as local gives Local. If the option is absent, CheckOptionType is
            // left unchanged.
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
                view.CheckOptionType = checkOptionSeting.Value == "cascaded"
                    ? ViewCheckOption.Cascaded
                    : ViewCheckOption.Local;
            }
        }
    }
}
