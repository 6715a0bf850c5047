/*
 * Adapts the shared ScriptFormatter to the IScriptFormatter interface used by the services, wiring
 * in a fixed set of formatters from FormatterFactory. Each Format overload forwards to that
 * formatter. A script result is formatted through its plan, a single parse-tree node is wrapped as
 * a one-element array, a plan is passed directly, and a single statement is turned into plain
 * text.
 */
using DraraVia.Models;
using Scripting.Formatting;
using Scripting.ParseTree;
using ScriptPlanning;

namespace DraraVia.Services
{
    public interface IScriptFormatter
    {
        FormattedScript Format(ScriptResult scriptResult);
        FormattedScript Format(ScriptPlan scriptPlan);
        FormattedScript Format(Node node);
        string Format(ScriptStatement scriptStatement);
    }

    public class PgScriptFormatter : IScriptFormatter
    {
        /// <summary>
        /// This expression-bodied property builds a new ScriptFormatter, and calls
        /// GetDatabaseFormatter again, on every access. No formatter state carries over between
        /// Format calls, and each public method reads it exactly once. The arguments are
        /// positional, so adding or moving a formatter means keeping this order in step with the
        /// ScriptFormatter constructor's parameters; DefaultFormatter stays last.
        /// </summary>
        private ScriptFormatter ScriptFormatter => new ScriptFormatter(
            FormatterFactory.GetDatabaseFormatter(),
            FormatterFactory.CreateSchemaFormatter,
            FormatterFactory.CreateViewFormatter,
            FormatterFactory.CreateOrReplaceViewFormatter,
            FormatterFactory.DropCreateViewFormatter,
            FormatterFactory.AlterDatabaseTablespaceFormatter,
            FormatterFactory.DropCreateTableFormatter,
            FormatterFactory.TableFormatter,
            FormatterFactory.AlterTableTablespaceFormatter,
            FormatterFactory.DropTableFormatter,
            FormatterFactory.AddColumnFormatter,
            FormatterFactory.DropColumnFormatter,
            FormatterFactory.AlterColumnIdentityFormatter,
            FormatterFactory.AlterColumnSerialFormatter,
            FormatterFactory.AlterTableOidsFormatter,
            FormatterFactory.AlterTableOwner,
            FormatterFactory.AlterTableCluster,
            FormatterFactory.AlterTableColumnsDatatype,
            FormatterFactory.AlterTableColumnsDefault,
            FormatterFactory.AlterTableColumnsNullability,
            FormatterFactory.AlterTableColumnsStatistics,
            FormatterFactory.AlterTableInherit,
            FormatterFactory.AlterTableNoInherit,
            FormatterFactory.AlterTableColumnsStorage,
            FormatterFactory.AlterTableRLSEnabled,
            FormatterFactory.AlterTableRLSForced,
            FormatterFactory.AddUniqueConstraintFormatter,
            FormatterFactory.AddCheckConstraintFormatter,
            FormatterFactory.AddFkConstraintFormatter,
            FormatterFactory.AlterUniqueConstraintFormatter,
            FormatterFactory.AlterCheckConstraintFormatter,
            FormatterFactory.AlterPrimaryKeyConstraintFormatter,
            FormatterFactory.DropUniqueConstraintFormatter,
            FormatterFactory.DropCheckConstraintFormatter,
            FormatterFactory.DropForeignKeyConstraintFormatter,
            FormatterFactory.CommentOnObjectFormatter,
            FormatterFactory.BeginTransactionFormatter,
            FormatterFactory.CommitTransactionFormatter,
            FormatterFactory.CreateRoleFormatter,
            FormatterFactory.CreateDomainFormatter,
            FormatterFactory.AlterFkFormatter,
            FormatterFactory.CreateExtensionFormatter,
            FormatterFactory.CreateIndexFormatter,
            FormatterFactory.CreateMaterializedViewFormatter,
            FormatterFactory.CreateFunctionFormatter,
            FormatterFactory.AlterFunctionFormatter,
            FormatterFactory.DropCreateFunctionFormatter,
            FormatterFactory.DropFunctionFormatter,
            FormatterFactory.CreateEnumFormatter,
            FormatterFactory.DropCreateEnumFormatter,
            FormatterFactory.CreateCompositeTypeFormatter,
            FormatterFactory.CreateSequenceFormatter,
            FormatterFactory.CreateTriggerFormatter,
            FormatterFactory.CreateForeignDataWrapperFormatter,
            FormatterFactory.CreateForeignTableFormatter,
            FormatterFactory.CreateServerFormatter,
            FormatterFactory.DefaultFormatter
        );

        public FormattedScript Format(ScriptResult scriptResult)
        {
            // Only the plan inside the result is formatted; no other member of ScriptResult is
            // read here.
            return Format(scriptResult.ScriptPlan);
        }

        public FormattedScript Format(Node node)
        {
            // The node is wrapped in a one-element array so the array-taking Format overload of
            // ScriptFormatter can handle a lone node.
            return ScriptFormatter.Format(new[] { node });
        }

        public FormattedScript Format(ScriptPlan scriptPlan)
        {
            return ScriptFormatter.Format(scriptPlan);
        }

        /// <summary>
        /// Unlike the other overloads, this one yields the formatted text as a plain string rather
        /// than a FormattedScript.
        /// </summary>
        public string Format(ScriptStatement scriptStatement)
        {
            return ScriptFormatter.Format(scriptStatement);
        }
    }
}
