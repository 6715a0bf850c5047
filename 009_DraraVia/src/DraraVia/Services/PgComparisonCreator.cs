/*
 * Compares two PostgreSQL snapshots by building one comparison builder per enabled object type and
 * running them together through a FullComparisonBuilder. CreateComparison picks a schema source
 * for each snapshot, then GetComparisonBuilder chooses builders from the ObjectsToInclude flags
 * and the two schema arguments. Build then receives the progress callback, the saveComparison
 * callback, the exception handler, the cancel check and the options. The caller's
 * comparisonModelsQuerier is handed on only to the table builder.
 */
using Comparison;
using Comparison.Comparers;
using ScriptPlanning;
using System.Collections.Generic;
using System.Linq;
using Comparing.ComparableDatabaseObjects.Postgres;
using DraraVia.Models;

namespace DraraVia.Services
{
    public class PgComparisonCreator : IComparisonCreator
    {
        /// <summary>
        /// xSchemaToCompare and ySchemaToCompare name the schema to compare on each side; when
        /// either is blank, cluster-level object types are compared as well.
        /// </summary>
        public void CreateComparison(Snapshot x, Snapshot y, string xSchemaToCompare, string ySchemaToCompare, ComparisonOptions comparisonOptions, System.Action<Comparison.Comparison> saveComparison, System.Action<string>? progressReporter = null, System.Func<bool>? shouldCancel = null, System.Action<System.Exception>? onException = null, IComparisonModelsQuerier? comparisonModelsQuerier = null)
        {
            // Missing progress and cancel callbacks become no-ops, so Build gets callable
            // delegates for both; onException is passed on as given, possibly null.
            progressReporter = progressReporter ?? (s => { });
            shouldCancel = shouldCancel ?? (() => false);

            // Uses Snapshot.SchemaSource if provided
            var xSource = x.SchemaSource ?? new PgCatalogSchemaSource(x.Catalog);
            // A snapshot without its own SchemaSource is read through a PgCatalogSchemaSource over
            // its Catalog.
            var ySource = y.SchemaSource ?? new PgCatalogSchemaSource(y.Catalog);

            var comparisonBuilder = GetComparisonBuilder(
                comparisonOptions, xSource, ySource,
                xSchemaToCompare, ySchemaToCompare, comparisonModelsQuerier);

            comparisonBuilder.Build(
                progressReporter, saveComparison, onException, shouldCancel, comparisonOptions);
        }

        /// <summary>
        /// Returns a FullComparisonBuilder over the builders for the enabled types; when every flag
        /// is off it receives an empty array.
        /// </summary>
        private static FullComparisonBuilder GetComparisonBuilder(ComparisonOptions comparisonOptions, ISchemaSource x, ISchemaSource y, string xSchema, string ySchema, IComparisonModelsQuerier? comparisonModelsQuerier)
        {
            // When both schema names are set, only compare the object types grouped under a schema.
            var singleSchemaComparison = !string.IsNullOrWhiteSpace(xSchema) && !string.IsNullOrWhiteSpace(ySchema);

            // Both names must be non-blank: "public" and "public" gives a single-schema
            // comparison, while "public" and "" does not, so in the second case roles, databases
            // and the other cluster-level builders are added when their flags are on. A disabled
            // type is held here as a null placeholder and removed below, and the remaining
            // builders keep this list order. The access-method builder is given empty schema names
            // rather than xSchema and ySchema.
            var comparisonBuilders = new List<IFullComparisonBuilder>() {
                comparisonOptions.ObjectsToInclude.CompareTables ? new TableFullComparisonBuilder(x, y, xSchema, ySchema, comparisonModelsQuerier) : null!,
                comparisonOptions.ObjectsToInclude.CompareViews ? new ViewFullComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareMaterializedViews ? new MaterializedViewComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareTriggers ? new TriggerFullComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareFunctions ? new FunctionFullComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareIndexes ? new IndexFullComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareCompositeTypes ? new CompositeTypeComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareEnums ? new EnumComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareDomains ? new DomainFullComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareConversions ? new ConversionComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareOperatorFamilies ? new OperatorFamilyComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareTextSearchParsers ? new TextSearchParserComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareTextSearchTemplates ? new TextSearchTemplateComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareTextSearchDictionaries ? new TextSearchDictionaryComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareTextSearchConfigurations ? new TextSearchConfigurationComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareStatistics ? new StatisticsComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.ComparePolicies ? new PolicyComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareCollations ? new CollationComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareSequences ? new SequenceComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareOperators ? new OperatorComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareForeignTables ? new ForeignTableComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareAggregates ? new AggregateComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareRanges ? new RangeComparisonBuilder(x, y, xSchema, ySchema) : null!,
                comparisonOptions.ObjectsToInclude.CompareExtensions ? new ExtensionFullComparisonBuilder(x, y, xSchema, ySchema) : null!,
                // Cluster-level objects are excluded from single-schema comparisons.
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareRoles ? new RoleFullComparisonBuilder(x, y) : null!,
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareDatabases ? new DatabaseFullComparisonBuilder(x, y) : null!,
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareUserMappings ? new UserMappingComparisonBuilder(x, y) : null!,
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.ComparePublications ? new PublicationComparisonBuilder(x, y) : null!,
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareSubscriptions ? new SubscriptionComparisonBuilder(x, y) : null!,
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareTablespaces ? new TablespaceComparisonBuilder(x, y) : null!,
#pragma warning disable CS0618
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareForeignServers ? new ForeignServerComparisonBuilder(x, y) : null!,
#pragma warning restore CS0618
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareEventTriggers ? new EventTriggerComparisonBuilder(x, y) : null!,
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareForeignDataWrappers ? new ForeignDataWrapperComparisonBuilder(x, y) : null!,
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareAccessMethods ? new AccessMethodComparisonBuilder(x, y, "", "") : null!,
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareCasts ? new CastComparisonBuilder(x, y) : null!,
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareSchemas ? new SchemaFullComparisonBuilder(x, y) : null!,
                !singleSchemaComparison && comparisonOptions.ObjectsToInclude.CompareSettings ? new SettingsFullComparisonBuilder(x, y) : null!
            };

            // Remove nulls
            comparisonBuilders.RemoveAll(c => c == null);

            // Copies the remaining builders into an array of non-nullable builders for the
            // FullComparisonBuilder constructor.
            var nonNullComparisonBuilders = comparisonBuilders
                .Where(c => c != null)
                .Select(c => c!)
                .ToArray();

            // The combined builder receives the per-type builders in the order they were listed
            // above.
            return new FullComparisonBuilder(nonNullComparisonBuilders);
        }
    }
}
