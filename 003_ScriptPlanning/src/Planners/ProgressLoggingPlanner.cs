/*
 * Rewrites a finished script plan so that a PostgreSQL RAISE NOTICE block follows each action,
 * stamping the object, the action and the clock time. A final notice marks completion. The rebuilt
 * change list replaces the old one, and the dependency order is reset to match it.
 */
using Scripting;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

public class ProgressLoggingPlanner : Planner
{
    public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
    {
        var newChanges = new List<ScriptChange>();

        foreach (var change in script.Changes)
        {
            var type = change.Statement.StatementType;

            // Keep the original change
            newChanges.Add(change);

            // Skip section headers and dependency comments
            if (type == StatementType.SectionHeader ||
                type == StatementType.DependencyComment)
                continue;

            // Add one RAISE NOTICE after each action
            var noticeStatement = CreateNotice(BuildNotice(change), StatementType.ProgressNotice);
            newChanges.Add(noticeStatement);
        }

        // Add migration complete notice at the end
        var completeNotice = CreateNotice(
            "DO $$ BEGIN RAISE NOTICE '[>>] Migration complete at %', clock_timestamp()::time; END $$;",
            StatementType.MigrationComplete);
        newChanges.Add(completeNotice);

        script.Changes.Clear();
        script.Changes.AddRange(newChanges);

        // Reset dependency order
        script.DependencyOrder.Clear();
        // Indices become 0 to n-1, so execution follows the rebuilt list: header, A, B becomes
        // header, A, notice, B, notice, complete, ordered 0 to 5.
        for (int i = 0; i < script.Changes.Count; i++)
            script.DependencyOrder.Add(i);
    }

    private static string BuildNotice(ScriptChange change)
    {
        var comparison = change.Comparison;
        // The name is schema-qualified when a schema is set, bare otherwise, and empty when there
        // is no comparison.
        var objectName = comparison != null
            ? (!string.IsNullOrEmpty(comparison.SchemaName)
                ? $"{comparison.SchemaName}.{comparison.Name}"
                : comparison.Name ?? "")
            : "";

        // Escape single quotes for SQL
        objectName = objectName.Replace("'", "''");

        var actionDesc = change.Statement.StatementType.DisplayName.ToLower()
            .Replace("'", "''");

        // RAISE fills the % placeholder with clock_timestamp()::time, and the object part is left
        // out when no name is known.
        var message = string.IsNullOrEmpty(objectName)
            ? $"[✓] % | {actionDesc}"
            : $"[✓] % | {objectName} | {actionDesc}";

        return $"DO $$ BEGIN RAISE NOTICE '{message}', clock_timestamp()::time; END $$;";
    }

    private static ScriptChange CreateNotice(string sql, StatementType type)
    {
        // The SQL is carried as a single terminal under a COMMENT clause node.
        var factory = new Scripting.ParseTree.NodeFactory();
        
        var statementNode = factory.CreateClause(Scripting.NonTerminalType.COMMENT);
        statementNode.AddChild(factory.CreateTerminal(sql));

        return new ScriptChange(
            new ScriptStatement(statementNode, type));
    }
}
