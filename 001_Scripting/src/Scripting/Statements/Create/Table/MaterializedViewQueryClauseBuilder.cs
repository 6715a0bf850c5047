/*
 * Supplies a materialized view's query as one raw terminal, preferring RawQuery when it is not
 * blank and falling back to Query. Trailing semicolons are trimmed ('SELECT 1;;' becomes 'SELECT
 * 1') because WITH DATA and a terminator follow the query.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class MaterializedViewQueryClauseBuilder : ClauseBuilder<IMaterializedView>
{
    public MaterializedViewQueryClauseBuilder() : base(NonTerminalType.VIEW_QUERY)
    {
    }

    protected override Node BuildClause(IMaterializedView materializedView)
    {
        string query = !string.IsNullOrWhiteSpace(materializedView.RawQuery) ? materializedView.RawQuery : materializedView.Query;
        return this.NodeFactory.CreateTerminal(query.TrimEnd(';'));
    }
}
