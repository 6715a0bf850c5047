/*
 * Builds a migration script plan from the results of a schema comparison. Each call assembles a
 * fresh list of planners covering PostgreSQL object kinds, from tables, enums, schemas and views
 * through indexes, functions, sequences, policies, casts, collations and ranges. Create and drop
 * planners usually pair with an AlterPlanner that groups alternative alter strategies for the same
 * type. Dependency, progress-logging and transaction planners are then appended according to the
 * flags and options. The whole list, together with the comparison results, direction and options,
 * goes to ScriptPlanner.Plan, which returns the ScriptPlan.
 */
using Comparison;
using Comparison.Comparers.Cluster;
using Catalogs;
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Create.Table;
using ScriptPlanning;

namespace DraraVia.Services;

/// <summary>
/// Holds no fields, so each call is independent and builds its planners from scratch.
/// </summary>
public class PgChangeScriptCreator : IChangeScriptCreator
{
    /// <summary>
    /// The dependencies, ruleDependencies and sequenceOwnerships arguments are used only when
    /// calculateDependencies is true. scriptingOptions may be null: it is replaced with a default
    /// instance before planning.
    /// </summary>
    public ScriptPlan CreateChangeScript(
        IEnumerable<Comparison.Comparison> comparisonResult,
        ScriptingDirection direction,
        IList<PgDepend> dependencies,
        ScriptingOptions scriptingOptions,
        IComparisonModelsQuerier? comparisonModelsQuerier = null,
        bool calculateDependencies = true, bool includeTransactionStatements = true,
        IList<RuleTableDependency>? ruleDependencies = null,
        IList<SequenceOwnership>? sequenceOwnerships = null)
    {
        // Every use of scriptingOptions in this list sits inside a factory lambda, so it reads the
        // variable when the lambda runs rather than when the list is built. Indexes are split on
        // IsExclusion. A plain index gets CREATE INDEX and DROP INDEX, while an exclusion index
        // gets an added or dropped constraint. The create-side filters read XObject and fall back
        // to YObject, so a comparison with only one side still resolves to an index. When the `as
        // IIndex` cast yields null, the `?? false` makes the index count as non-exclusion.
        List<Planner> plannerList = new List<Planner>
        {
            new CreateTablePlanner(),
            new RenameTablePlanner(),
            new GrantPrivilegesPlanner(),
            new RevokePrivilegesPlanner(),
            new DropObjectPlanner<ITable>(KeyWords.TABLE, ScriptPlanning.StatementType.DropTable),

            new AlterTablePlanner(new IAlterPlanner<ITable>[]
            {
                new ReorderTableColumnsPlanner(),

                new DropRecreateTablePlanner(),

                new AddColumnPlanner(),
                new DropColumnPlanner(),
                new AlterColumnDataTypePlanner(),
                new AlterColumnDataTypeMaxLengthPlanner(),
                new AlterColumnDataTypePrecisionPlanner(),
                new AlterColumnDefaultPlanner(),
                new AlterColumnNullabilityPlanner(),
                new AlterColumnStatisticsPlanner(),
                new AlterColumnStoragePlanner(),
                new AlterColumnGeneratedIdentityPlanner(),
                new AlterColumnDataTypeSerialPlanner(),

                new AddParentsPlanner(),
                new DropParentsPlanner(),
                new AlterWithOidsPlanner(),
                new AlterTablespacePlanner(),
                new SetCommentPlanner(),
                new SetColumnCommentPlanner(),
                new AlterOwnerPlanner(),
                new AlterClusteredOnPlanner(),
                new AlterRowLevelSecurityPlanner(),
                new AlterRowLevelSecurityForcedPlanner(),

                new AddPrimaryKeyConstraintPlanner(),
                new RenamePrimaryKeyConstraintPlanner(),
                new AlterPrimaryKeyConstraintPlanner(),

                new AddUniqueConstraintPlanner(),
                new AlterUniqueConstraintPlanner(),
                new DropUniqueConstraintPlanner(),

                new AddCheckConstraintsPlanner(),
                new AlterCheckConstraintPlanner(),
                new DropCheckConstraintPlanner(),

                new AddForeignKeyConstraintPlanner(),
                new AlterForeignKeyDeferrabilityConstraintPlanner(),
                new AlterForeignKeyConstraintPlanner(),
                new DropForeignKeyConstraintPlanner(),

                new CreatePartitionsPlanner(),
                new DropPartitionsPlanner(),
            }),

            new AddNewTableForeignKeyPlanner(),

            new CreateEnumPlanner(),
            new AlterPlanner<IEnum>(new IAlterPlanner<IEnum>[]
            {
                new AddEnumValuePlanner(),
                new DropRecreateEnumPlanner(),
            }),
            new DropEnumPlanner(),

            new AlterPlanner<IConfigurationParameters>(new IAlterPlanner<IConfigurationParameters>[]
            {
                new CreateObjectPlanner<IConfigurationParameters>(ScriptPlanning.StatementType.ConfigurationParameters, () => new SetConfigurationParameters()),
            }),

            new CreateSchemaPlanner(),
            new DropObjectPlanner<ISchema>(KeyWords.SCHEMA, ScriptPlanning.StatementType.DropSchema),

            new CreateObjectPlanner<IView>(ScriptPlanning.StatementType.CreateView, () => new CreateViewStatement(scriptingOptions, false)
                , null,
                (v, o) => CreateViewSqlWriter.Write(v, o!)),

            new DropObjectPlanner<IView>(KeyWords.VIEW, ScriptPlanning.StatementType.DropView),

            new AlterPlanner<IView>(new IAlterPlanner<IView>[]
            {
                new CreateObjectPlanner<IView>(ScriptPlanning.StatementType.CreateOrReplaceView, () => new CreateViewStatement(scriptingOptions, true),
                    (c) =>
                        {
                            // Limits CREATE OR REPLACE VIEW to alterations whose column set is
                            // unchanged. Only sub-comparisons of type Column are inspected, so
                            // differences in the view's other properties do not block this path.
                            var columnChanges = c.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.Column);
                            // A view with no column sub-comparisons qualifies, and so does one
                            // where every column is Identical. For example, three columns all
                            // Identical gives true, but one changed column gives false. That case
                            // leaves DropRecreateViewPlanner in the same group.
                            return columnChanges.Count() == 0 || columnChanges.All(s => s.Status() == DiffStatus.Identical);
                        }),
                new DropRecreateViewPlanner(),
            }),

            new CreateRolePlanner(),

            new CreateDomainPlanner(),
            new DropObjectPlanner<IDomain>(KeyWords.DOMAIN, ScriptPlanning.StatementType.DropDomain),

            new DropObjectPlanner<IRange>(KeyWords.TYPE, ScriptPlanning.StatementType.DropRange),

            new CreateExtensionPlanner(),

            new CreateObjectPlanner<IIndex>(ScriptPlanning.StatementType.CreateIndex, () => new CreateIndexStatement(scriptingOptions), i => !(((i.XObject ?? i.YObject) as IIndex)?.IsExclusion ?? false), (i, o) => CreateIndexSqlWriter.Write(i, o!)),
            new CreateObjectPlanner<IIndex>(ScriptPlanning.StatementType.AddExclusionConstraint, () => new AddExclusionConstraintStatement(), i => ((i.XObject ?? i.YObject) as IIndex)?.IsExclusion ?? false),
            new DropObjectPlanner<IIndex>(KeyWords.INDEX, ScriptPlanning.StatementType.DropIndex, null, i => i.IsExclusion == false),
            new DropObjectPlanner<IIndex>(KeyWords.CONSTRAINT, ScriptPlanning.StatementType.DropExclusionConstraint, () => new DropExclusionConstraintStatement(), i => i.IsExclusion == true),
            new AlterPlanner<IIndex>(new IAlterPlanner<IIndex>[]
            {
                new DropRecreateIndexPlanner(),
            }),

            new CreateMaterializedViewPlanner(),
            new AlterPlanner<IMaterializedView>(new IAlterPlanner<IMaterializedView>[]
            {
                new RefreshMaterializedViewPlanner(),

                new AlterMViewOwnerPlanner(),
                new AlterMViewTablespacePlanner(),
                new AlterMViewQueryPlanner(),
            }),

            new DropMaterializedViewPlanner(),

            new CreateObjectPlanner<IFunction>(ScriptPlanning.StatementType.CreateFunction, () => new CreateFunctionStatement(scriptingOptions), null,
                (f, o) => CreateFunctionSqlWriter.Write(f, o!)),

            new AlterPlanner<IFunction>(new IAlterPlanner<IFunction>[]
            {
                new CreateObjectPlanner<IFunction>(ScriptPlanning.StatementType.CreateOrReplaceFunction, () => new CreateOrReplaceFunctionStatement(scriptingOptions),
                    (c) =>
                        {
                            // Same pattern as the view rule, applied to function arguments. CREATE
                            // OR REPLACE FUNCTION is considered only when the argument list is
                            // unchanged.
                            var columnChanges = c.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.FunctionArgument);
                            // Three conditions must all hold: no changed arguments, no ReturnType
                            // difference and no Comment difference. For example, a function whose
                            // only difference is its comment gives false here, which leaves
                            // SetFunctionCommentPlaner and DropRecreateFunctionPlanner in the
                            // group. A changed return type also gives false.
                            return (columnChanges.Count() == 0 || columnChanges.All(s => s.Status() == DiffStatus.Identical))
                                && c.Differences.Any(d => d.DifferenceProperty == DifferenceProperty.ReturnType) == false
                                && c.Differences.Any(d => d.DifferenceProperty == DifferenceProperty.Comment) == false;
                        }),
                new SetFunctionCommentPlaner(),
                new DropRecreateFunctionPlanner()
            }),
            new DropFunctionPlanner(),

            new CreateTriggerPlanner(),
            new DropObjectPlanner<ITrigger>(KeyWords.TRIGGER, ScriptPlanning.StatementType.DropTrigger, () => new DropTriggerStatement()),

            new CreateObjectPlanner<ICompositeType>(ScriptPlanning.StatementType.CreateCompositeType, () => new CreateCompositeTypeStatement(scriptingOptions), null,
                (t, o) => CreateCompositeTypeSqlWriter.Write(t, o!)),

            new DropObjectPlanner<ICompositeType>(KeyWords.TYPE, ScriptPlanning.StatementType.DropType),

            new CreateObjectPlanner<ISequence>(ScriptPlanning.StatementType.CreateSequence, () => new CreateSequenceStatement(scriptingOptions), null,
                (s, o) => CreateSequenceSqlWriter.Write(s, o!)),

            new DropObjectPlanner<ISequence>(KeyWords.SEQUENCE, ScriptPlanning.StatementType.DropSequence),

            new CreateObjectPlanner<IPolicy>(ScriptPlanning.StatementType.CreatePolicy, () => new CreatePolicyStatement(), null,
                (p, o) => CreatePolicySqlWriter.Write(p)),

            new DropObjectPlanner<IPolicy>(KeyWords.POLICY, ScriptPlanning.StatementType.DropPolicy, () => new DropPolicyStatement()),

            new CreateObjectPlanner<IPublication>(ScriptPlanning.StatementType.CreatePublication, () => new CreatePublicationStatement(), null,
                (p, o) => CreatePublicationSqlWriter.Write(p)),

            new DropObjectPlanner<IPublication>(KeyWords.PUBLICATION, ScriptPlanning.StatementType.DropPublication),

            new CreateObjectPlanner<IAggregate>(ScriptPlanning.StatementType.CreateAggregate, () => new CreateAggregateStatement(scriptingOptions), null,
                (a, o) => CreateAggregateSqlWriter.Write(a, o!)),

            new DropObjectPlanner<IAggregate>(KeyWords.AGGREGATE, ScriptPlanning.StatementType.DropAggregate, () => new DropAggregateStatement()),

            new CreateObjectPlanner<IOperator>(ScriptPlanning.StatementType.CreateOperator, () => new CreateOperatorStatement(), null,
                (op, o) => CreateOperatorSqlWriter.Write(op)),

            new DropObjectPlanner<IOperator>(KeyWords.OPERATOR, ScriptPlanning.StatementType.DropOperator, () => new DropOperatorStatement()),

            new CreateObjectPlanner<ICast>(ScriptPlanning.StatementType.CreateCast, () => new CreateCastMethodStatement(), null,
                (c, o) => CreateCastSqlWriter.Write(c)),

            new DropObjectPlanner<ICast>(KeyWords.CAST, ScriptPlanning.StatementType.DropCast, () => new DropCastStatement()),

            new CreateObjectPlanner<IEventTrigger>(ScriptPlanning.StatementType.CreateEventTrigger, () => new CreateEventTriggerStatement(), null,
                (e, o) => CreateEventTriggerSqlWriter.Write(e)),

            new DropObjectPlanner<IEventTrigger>(KeyWords.EVENT_TRIGGER, ScriptPlanning.StatementType.DropEventTrigger),

            new CreateObjectPlanner<ICollation>(ScriptPlanning.StatementType.CreateCollation, () => new CreateCollationStatement(), null,
                (c, o) => CreateCollationSqlWriter.Write(c)),

            new CreateObjectPlanner<IRange>(ScriptPlanning.StatementType.CreateRange, () => new CreateRangeStatement(scriptingOptions), null,
                (r, o) => CreateRangeSqlWriter.Write(r, o!)),
        };

        // DependenciesPlanner receives the same comparisonResult as the planner itself, plus the
        // catalog dependency, rule and sequence-ownership lists. ruleDependencies and
        // sequenceOwnerships may still be null here. When the flag is false, none of these lists
        // is used.
        if(calculateDependencies)
            plannerList.Add(new DependenciesPlanner(dependencies, comparisonResult, ruleDependencies, sequenceOwnerships));

        // Uses `?.` because scriptingOptions has not yet been defaulted at this point. A null
        // options object therefore means no progress logging, even though the default instance is
        // created afterwards.
        if(scriptingOptions?.IncludeProgressLogging ?? false)
            plannerList.Add(new ProgressLoggingPlanner());

        // Appended after every other planner when transaction statements are wanted; with the flag
        // false, no TransactionPlanner is created.
        if(includeTransactionStatements)
            plannerList.Add(new TransactionPlanner());

        // The planners are handed over in the order built above, with the optional planners last
        // in the order dependencies, progress logging, transaction.
        var scriptPlanner = new ScriptPlanner(plannerList);

        // Reassigning the parameter also changes what the statement factory lambdas above see,
        // because C# closures capture the variable. Any factory invoked after this line gets the
        // default options instead of null.
        scriptingOptions = scriptingOptions ?? new ScriptingOptions();
        // comparisonModelsQuerier is passed through unchanged and may be null. The result of Plan
        // is returned directly, with no post-processing here.
        return scriptPlanner.Plan(comparisonResult, direction, scriptingOptions, comparisonModelsQuerier);
    }
}
