/*
 * Creates views reported as to be created by rebuilding each view's definition from a Postgres
 * catalog rather than from the compared object. The catalog for the source side is chosen from the
 * script direction. Each view's class entry is then found by OID, and a factory turns it into the
 * view passed to the statement builder.
 */
using Catalogs;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    public class CreateViewPlanner : Planner
    {
        public CreateViewPlanner(PgCatalog catalogX, PgCatalog catalogY)
        {
            CatalogX = catalogX;
            CatalogY = catalogY;
        }

        private PgCatalog CatalogX { get; }

        private PgCatalog CatalogY { get; }

        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            // Deploying to X draws from catalog Y; any other direction uses catalog X.
            PgCatalog catalogToUse = script.Direction == ScriptingDirection.DeployingToX ? CatalogY : CatalogX;

            var viewsToBeCreated = ObjectsToBeCreated<IView>(script);

            viewsToBeCreated.ForEach(c =>
            {
                var viewToCreate = (c.XObject ?? c.YObject) as IView;

                // First throws if no class entry in the chosen catalog has the view's OID.
                var pgClass = catalogToUse.PgClasses.First(p => p.Value.Oid.Value == viewToCreate.Oid).Value;

                var viewFactory = new ViewFactory();
                var builder = new CreateViewStatement();
                var sqlText = builder.Build(viewFactory.CreateView(catalogToUse, pgClass));

                var scriptStatement = new ScriptStatement(sqlText,
                    StatementType.CreateView);

                script.AddScriptStatement(scriptStatement, viewToCreate, c);
            });
        }
    }
}
