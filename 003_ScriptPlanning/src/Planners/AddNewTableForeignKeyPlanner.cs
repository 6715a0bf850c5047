/*
 * For every table the plan will create, emits one add-foreign-key statement covering all of that
 * table's foreign key constraints. Tables without constraints are skipped.
 */
using Scripting.Statements.Create.Table;
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;

namespace ScriptPlanning;

public class AddNewTableForeignKeyPlanner : Planner
{
    public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
    {
        foreach(var comparison in ObjectsToBeCreated<ITable>(script))
        {
            // Whichever side holds the table is used, X first. Comparisons whose object is not an
            // ITable are skipped.
            if ((comparison.XObject ?? comparison.YObject) is not ITable table) continue;
            // A null constraint collection makes the left side null, so the comparison is false
            // and the table is skipped.
            if (table.ForeignKeyConstraints?.Count() > 0)
            {
                var stmt = new ScriptStatement(StatementType.AddForeignKeyConstraint, AddForeignKeySqlWriter.Write(table));
                script.AddScriptStatement(stmt, table, comparison);
            }
        }
    }
}
