/*
 * Produces the creation script text for one extended statistics object.
 */
using Catalogs;
using DatabaseObjects.Postgres;
using Scripting.Formatting;
using Scripting.Statements.Create.Table;
using DraraVia.Controllers;

namespace DraraVia.Services.Postgres;

public class CreateStatisticsScripter : ICreateStatisticsScripter, IObjectScripter
{
    public string GetScript(PgCatalog pgCatalog, uint statisticsId)
    {
        // Matches on the hash of the statistics name alone. When two names hash the same the first
        // wins, and when none matches First throws InvalidOperationException.
        var pgStatisticExt = pgCatalog.PgStatisticsEx.First(p => Utils.NameUtils.HashName(p.StxName) == statisticsId);

        var createStatisticsStatement = new CreateStatisticsStatement();
        var parseTreeNode = createStatisticsStatement.Build(StatisticsFactory.Create(pgStatisticExt, pgCatalog.PgStatisticsTableAttribute));
        var scriptFormatter = new ScriptFormatter(FormatterFactory.CreateStatisticsFormatter);
        return scriptFormatter.Format(parseTreeNode).ScriptText();
    }
}
