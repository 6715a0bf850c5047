/*
 * Adapts the shared ScriptFormatter to PostgreSQL by feeding it a fixed, ordered list of
 * formatters from FormatterFactory. Each public Format overload builds that formatter and forwards
 * to the matching ScriptFormatter overload. Plans are formatted change by change, while parse-tree
 * nodes and single statements are each formatted as one unit. The order of the list decides which
 * formatter handles each piece.
 */
namespace Scripting.Formatting
{
    public class PgScriptFormatter : IScriptFormatter
    {
        /// <summary>
        /// Builds a new ScriptFormatter on every access, calling GetDatabaseFormatter again and
        /// reading each factory member again. Nothing is stored on this object, so every Format
        /// call starts from a freshly assembled list and no formatter state is carried between
        /// calls through this class.
        /// </summary>
        private ScriptFormatter ScriptFormatter
        {
            get
            {
                // Order matters. For a plan, each change goes to the first formatter here whose
                // Format returns true; for a single statement, the first one returning non-blank
                // text wins. DefaultFormatter sits last, so it is only tried after every other
                // entry has declined. Moving an entry ahead of another changes which of them
                // handles a change both would accept. For parse-tree nodes only the first entry,
                // the database formatter, is consulted.
                return new ScriptFormatter(FormatterFactory.GetDatabaseFormatter(),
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
                                              FormatterFactory.DropCreateIndexFormatter,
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
                                              FormatterFactory.CreateRangeFormatter,
                                              FormatterFactory.ConfigurationParametersFormatter,
                                              FormatterFactory.ProgressNoticeFormatter,
                                              FormatterFactory.SchemaCompleteFormatter,
                                              FormatterFactory.MigrationCompleteFormatter,
                                              FormatterFactory.ReorderTableColumnsFormatter,
                                              FormatterFactory.DefaultFormatter);
            }
        }

        /// <summary>
        /// Passes the node to the database formatter alone, because ScriptFormatter stops after the
        /// first formatter for nodes.
        /// </summary>
        public FormattedScript Format(Scripting.ParseTree.Node node)
        {
            return ScriptFormatter.Format(node);
        }

        /// <summary>
        /// Formats every change of the plan, in the plan's dependency order when that order has one
        /// entry per change and in list order otherwise.
        /// </summary>
        public FormattedScript Format(ScriptPlanning.ScriptPlan scriptPlan)
        {
            return ScriptFormatter.Format(scriptPlan);
        }

        /// <summary>
        /// Returns the first non-blank text the ordered formatters produce for the statement, or an
        /// empty string if none of them produce any.
        /// </summary>
        public string Format(ScriptPlanning.ScriptStatement scriptStatement)
        {
            return ScriptFormatter.Format(scriptStatement);
        }
    }
}
