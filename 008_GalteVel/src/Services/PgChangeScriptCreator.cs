/*
 * Turns a set of schema comparison results into a ScriptPlan of change statements for PostgreSQL
 * objects. CreateChangeScript builds a new list of planner objects on every call, grouped by
 * object kind such as tables, foreign keys, enums, views, indexes and functions; each entry pairs
 * a statement type with a statement factory, and some entries also carry a predicate. Planners for
 * dependencies, progress logging and transaction statements are appended after the fixed list,
 * depending on the arguments. The finished list goes to a ScriptPlanner, whose Plan call takes the
 * comparisons, direction, options and optional model querier and produces the plan that is
 * returned.
 */
#nullable enable
using System;
using System.Linq;
using System.Collections.Generic;

using Comparison;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Statements;
using Scripting.Statements.Create.Table;
using ScriptPlanning;
using Catalogs;


namespace GalteVel.Services;

/// <summary>
/// Declares no fields, so every call depends only on its arguments and one instance can serve any
/// number of calls.
/// </summary>
public class PgChangeScriptCreator
{
    /// <summary>
    /// When calculateDependencies is true, dependencies must be non-null because its Count is read
    /// directly, while ruleDependencies and sequenceOwnerships may be null. comparisonResult goes
    /// to both DependenciesPlanner and ScriptPlanner.Plan, so a lazily built sequence can be
    /// enumerated more than once.
    /// </summary>
    public ScriptPlan CreateChangeScript(
        IEnumerable<Comparison.Comparison> comparisonResult,
        ScriptingDirection direction,
        IList<PgDepend> dependencies,
        ScriptingOptions scriptingOptions,
        IComparisonModelsQuerier? comparisonModelsQuerier = null,
        bool calculateDependencies = true,
        bool includeTransactionStatements = true,
        IList<RuleTableDependency>? ruleDependencies = null,
        IList<SequenceOwnership>? sequenceOwnerships = null)
    {
        // Foreign keys get their own AlterTablePlanner after AddNewTableForeignKeyPlanner, apart
        // from the column and constraint one. Indexes are split by IsExclusion: the two create
        // predicates are exact complements, and a null or non-index object goes to the plain
        // CreateIndex planner because "is not { IsExclusion: true }" holds for it. The drop
        // predicates IsExclusion == false and IsExclusion split every index between the
        // INDEX-keyword and CONSTRAINT-keyword planners in the same way. The factory lambdas
        // capture scriptingOptions exactly as passed, not the default that is put in its place for
        // Plan.
        List<Planner> planners =
        [
            // CREATE
            new CreateTablePlanner(),
            new RenameTablePlanner(),
            new GrantPrivilegesPlanner(),
            new RevokePrivilegesPlanner(),
            new DropObjectPlanner<ITable>(KeyWords.TABLE, StatementType.DropTable),

            // ALTER
            new AlterTablePlanner([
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
                new CreatePartitionsPlanner(),
                new DropPartitionsPlanner()
            ]),

            new AddNewTableForeignKeyPlanner(),
            new AlterTablePlanner([
                new DropForeignKeyConstraintPlanner(),
                new AddForeignKeyConstraintPlanner(),
                new AlterForeignKeyDeferrabilityConstraintPlanner(),
                new AlterForeignKeyConstraintPlanner()]),

            // enum
            new CreateEnumPlanner(),
            new AlterPlanner<IEnum>([
                new AddEnumValuePlanner(),
                new DropRecreateEnumPlanner()]),

            new DropEnumPlanner(),

            // configuration parameters
            new AlterPlanner<IConfigurationParameters>([
                new CreateObjectPlanner<IConfigurationParameters>(
                    StatementType.ConfigurationParameters,
                    () => new SetConfigurationParameters())
            ]),

            // schema
            new CreateSchemaPlanner(),
            new DropObjectPlanner<ISchema>(KeyWords.SCHEMA, StatementType.DropSchema),

            // view
            new CreateObjectPlanner<IView>(StatementType.CreateView,
                () => new CreateViewStatement(scriptingOptions, false)),

            new DropObjectPlanner<IView>(KeyWords.VIEW,
                StatementType.DropView),

            new AlterPlanner<IView>([
                new CreateObjectPlanner<IView>(StatementType.CreateOrReplaceView,
                    () => new CreateViewStatement(scriptingOptions, true),
            c =>
                 {
                     // Only column subcomparisons are considered; subcomparisons of any other
                     // object type have no effect on this view predicate.
                     var subcomparisons = c.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.Column);
                     // Returns true when the view has no column subcomparisons or every one is
                     // Identical. Example: columns a and b both Identical gives Count 2 and All
                     // true, so the result is true; if b has any other status, the result is false
                     // and this create-or-replace planner's predicate rejects the view.
                     return subcomparisons.Count() == 0 || subcomparisons.All(s => s.Status() == DiffStatus.Identical);
                 }),
                new DropRecreateViewPlanner()
            ]),

            // role
            new CreateRolePlanner(),

            // domain
            new CreateDomainPlanner(),
            new DropObjectPlanner<IDomain>(KeyWords.DOMAIN,
                StatementType.DropDomain),

            new DropObjectPlanner<IRange>(KeyWords.TYPE,
                StatementType.DropRange),

            // extension
            new CreateExtensionPlanner(),


            // index
            new CreateObjectPlanner<IIndex>(StatementType.CreateIndex, () => new CreateIndexStatement(scriptingOptions), c=> (c.XObject ?? c.YObject) as IIndex is not { IsExclusion: true }),
            new CreateObjectPlanner<IIndex>(StatementType.AddExclusionConstraint, () => new AddExclusionConstraintStatement(), c=>  (c.XObject ?? c.YObject) as IIndex is { IsExclusion: true }),
            new DropObjectPlanner<IIndex>(KeyWords.INDEX, StatementType.DropIndex, null, i => i.IsExclusion == false),
            new DropObjectPlanner<IIndex>(KeyWords.CONSTRAINT, StatementType.DropExclusionConstraint, () => new DropExclusionConstraintStatement(), i => i.IsExclusion),
            new AlterPlanner<IIndex>(
                [
                    new DropRecreateIndexPlanner()
                ]),

            // materialized view
            new CreateMaterializedViewPlanner(),
            new AlterPlanner<IMaterializedView>([
                new RefreshMaterializedViewPlanner(),
                new AlterMViewOwnerPlanner(),
                new AlterMViewTablespacePlanner(),
                new AlterMViewQueryPlanner(),
            ]),

            new DropMaterializedViewPlanner(),

            //functions / triggers
            new CreateObjectPlanner<IFunction>(StatementType.CreateFunction, () => new CreateFunctionStatement(scriptingOptions)),
            new AlterPlanner<IFunction>([
                new CreateObjectPlanner<IFunction>(
                    StatementType.CreateOrReplaceFunction,
                    () => new CreateOrReplaceFunctionStatement(scriptingOptions),
                    c =>
                     {
                         // Follows the view predicate's pattern, but keeps only FunctionArgument
                         // subcomparisons.
                         var subcomparisons = c.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.FunctionArgument);
                         // An empty or fully Identical argument list passes on to the return-type
                         // and comment test below.
                         if (subcomparisons.Count() == 0 || subcomparisons.All(s => s.Status() == DiffStatus.Identical))
                         {
                             // Identical arguments are not enough: any ReturnType or Comment
                             // difference makes the result false. Example: a function whose only
                             // difference is its Comment gives false here. A function with
                             // arguments unchanged and differences only in other properties gives
                             // true.
                             return c.Differences.Any(d => d.DifferenceProperty == DifferenceProperty.ReturnType) == false &&
                                    c.Differences.Any(d => d.DifferenceProperty == DifferenceProperty.Comment) == false;
                         }
                         // Any argument subcomparison whose status is not Identical ends here with
                         // false, and the Differences list is not examined.
                         return false;
                     }),
                new SetFunctionCommentPlaner(),
                new DropRecreateFunctionPlanner()
            ]),

            new DropFunctionPlanner(),

            new CreateTriggerPlanner(),
            new DropObjectPlanner<ITrigger>(KeyWords.TRIGGER,
                StatementType.DropTrigger, () => new DropTriggerStatement()),

            new CreateObjectPlanner<ICompositeType>(StatementType.CreateCompositeType, () => new CreateCompositeTypeStatement(scriptingOptions)),
            new DropObjectPlanner<ICompositeType>(KeyWords.TYPE, StatementType.DropType),

            new CreateObjectPlanner<ISequence>(StatementType.CreateSequence, () => new CreateSequenceStatement(scriptingOptions)),
            new DropObjectPlanner<ISequence>(KeyWords.SEQUENCE, StatementType.DropSequence),

            new CreateObjectPlanner<IPolicy>(StatementType.CreatePolicy, () => new CreatePolicyStatement()),
            new DropObjectPlanner<IPolicy>(KeyWords.POLICY, StatementType.DropPolicy, () => new DropPolicyStatement()),
            new CreateObjectPlanner<IPublication>(StatementType.CreatePublication, () => new CreatePublicationStatement()),
            new DropObjectPlanner<IPublication>(KeyWords.PUBLICATION, StatementType.DropPublication),

            new CreateObjectPlanner<IAggregate>(StatementType.CreateAggregate, () => new CreateAggregateStatement(scriptingOptions)),
            new DropObjectPlanner<IAggregate>(KeyWords.AGGREGATE, StatementType.DropAggregate, () => new DropAggregateStatement()),
            new CreateObjectPlanner<IAccessMethod>(StatementType.CreateAccessMethod, () => new CreateAccessMethodStatement()),
            new CreateObjectPlanner<ICast>(StatementType.CreateCast, () => new CreateCastMethodStatement()),
            new DropObjectPlanner<ICast>(KeyWords.CAST, StatementType.DropCast, () => new DropCastStatement()),
            new CreateObjectPlanner<ICollation>(StatementType.CreateCollation, () => new CreateCollationStatement()),
            new CreateObjectPlanner<IConversion>(StatementType.CreateConversion, () => new CreateConversionStatement()),
            new CreateObjectPlanner<IEventTrigger>(StatementType.CreateEventTrigger, () => new CreateEventTriggerStatement()),
            new DropObjectPlanner<IEventTrigger>(KeyWords.EVENT_TRIGGER, StatementType.DropEventTrigger),
            new CreateObjectPlanner<IForeignDataWrapper>(StatementType.CreateForeignDataWrapper, () => new CreateForeignDataWrapperStatement()),
            new CreateObjectPlanner<IForeignServer>(StatementType.CreateServer, () => new CreateServerStatement(scriptingOptions)),
            new CreateObjectPlanner<IForeignTable>(StatementType.CreateForeignTable, () => new CreateForeignTableStatement(scriptingOptions)),
            new CreateObjectPlanner<IOperator>(StatementType.CreateOperator, () => new CreateOperatorStatement()),
            new DropObjectPlanner<IOperator>(KeyWords.OPERATOR, StatementType.DropOperator, () => new DropOperatorStatement()),
            new CreateObjectPlanner<IOperatorFamily>(StatementType.CreateOperatorFamily, () => new CreateOperatorFamilyStatement()),
            new CreateObjectPlanner<IRange>(StatementType.CreateRange, () => new CreateRangeStatement(scriptingOptions)),
            new CreateObjectPlanner<IStatistics>(StatementType.CreateStatistics, () => new CreateStatisticsStatement()),
            new CreateObjectPlanner<ISubscription>(StatementType.CreateSubscription, () => new CreateSubscriptionStatement()),
            new CreateObjectPlanner<ITextSearchParser>(StatementType.CreateTextSearchParser, () => new CreateTextSearchParserStatement()),
            new CreateObjectPlanner<ITextSearchTemplate>(StatementType.CreateTextSearchTemplate, () => new CreateTextSearchTemplateStatement()),
            new CreateObjectPlanner<ITextSearchDictionary>(StatementType.CreateTextSearchDictionary, () => new CreateTextSearchDictionaryStatement()),
            new CreateObjectPlanner<ITextSearchConfiguration>(StatementType.CreateTextSearchConfiguration, () => new CreateTextSearchConfigStatement()),
            new CreateObjectPlanner<IUserMapping>(StatementType.CreateUserMapping, () => new CreateUserMappingStatement()),
        ];

        // With calculateDependencies false, dependencies, ruleDependencies and sequenceOwnerships
        // are never read.
        if (calculateDependencies)
        {
            // Null rule and sequence lists count as zero through ?.Count ?? 0. Example: an empty
            // dependencies list, null ruleDependencies and two sequence ownerships give 0, 0 and
            // 2, so the planner is added. When all three counts are zero, no DependenciesPlanner
            // is added.
            if((dependencies.Count > 0) || ((ruleDependencies?.Count ?? 0) > 0) || ((sequenceOwnerships?.Count ?? 0) > 0))
            {
                // Gets the same comparisonResult sequence that Plan receives below, along with the
                // possibly null rule and sequence lists.
                planners.Add(new DependenciesPlanner(dependencies, comparisonResult, ruleDependencies, sequenceOwnerships));
            }
        }

        // The ?. makes the test a nullable bool, so a null scriptingOptions reads as false and
        // progress logging is left out.
        if (scriptingOptions?.IncludeProgressLogging == true)
        {
            // Appended after the optional DependenciesPlanner and before the optional
            // TransactionPlanner.
            planners.Add(new ProgressLoggingPlanner());
        }

        if (includeTransactionStatements)
        {
            // Appended last, so when present the TransactionPlanner ends the list given to
            // ScriptPlanner.
            planners.Add(new TransactionPlanner());
        }

        // The list reaches ScriptPlanner in the order it was built here: the fixed entries first,
        // then the optional planners in the order they were appended.
        var scriptPlanner = new ScriptPlanner(planners);
        // A null scriptingOptions is replaced by a new default ScriptingOptions only for this
        // call. comparisonModelsQuerier is passed through unchanged and may be null.
        var plan = scriptPlanner.Plan(comparisonResult, direction, scriptingOptions ?? new ScriptingOptions(), comparisonModelsQuerier);

        // The plan is returned as Plan produced it, with no further processing here.
        return plan;
    }
}
