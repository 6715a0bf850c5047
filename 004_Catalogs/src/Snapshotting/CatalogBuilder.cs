/*
 * Turns a set of object-type filter flags into a list of catalog readers, then runs them against a
 * database connection and collects every row they produce into one PgCatalog through an
 * ObjectAdder. Build runs the readers one after another on a single connection. BuildParallel
 * spreads them over several workers, each with its own connection and partial catalog, and then
 * merges the partial catalogs. Both paths finish by trimming the database entries to the current
 * database. Both also take an optional progress callback and an optional cancellation check, which
 * they pass down to each reader.
 */
using System.Data.Common;
using Catalogs;
using Catalogs.V2;
using Comparison.Comparers;
using Snapshotting;
using V2 = Catalogs.V2;

namespace CatalogBuilders;

public class CatalogBuilder
{
	/// <summary>
	/// Readers run in list order on the serial path, and their order is set by the constructor that
	/// fills this list.
	/// </summary>
	private readonly List<IObjectReader> ObjectReaders = [];

	public CatalogBuilder(params IObjectReader[] objectReaders)
	{
		// The list is replaced with a copy of the given readers, so later changes to the caller's
		// array do not affect this builder.
		ObjectReaders = objectReaders.ToList();
	}

	/// <summary>
	/// Each flag adds the readers that its object kind depends on, so one catalog such as pg_class
	/// is read when any of several kinds is requested. With every flag off the list stays empty,
	/// and Build then returns a catalog that holds only the database name.
	/// </summary>
	public CatalogBuilder(Queries catalogQueries, ObjectTypeFilterOptions objectsToInclude)
	{
		if (objectsToInclude.CompareTables || objectsToInclude.CompareForeignTables)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgConstraint>(catalogQueries, "pg_constraint"),
			]);
		}

		if (objectsToInclude.CompareTables || objectsToInclude.CompareViews || objectsToInclude.CompareMaterializedViews
			|| objectsToInclude.CompareIndexes || objectsToInclude.CompareCompositeTypes)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgClass>(catalogQueries, "pg_class"),
				new ObjectReader<PgAttribute>(catalogQueries, "pg_attribute"),
				new ObjectReader<PgAttrDef>(catalogQueries, "pg_attrdef"),
			]);
		}

		if (objectsToInclude.CompareTables || objectsToInclude.CompareIndexes)
		{
			ObjectReaders.Add(new ObjectReader<PgIndex>(catalogQueries, "pg_index"));
		}

		if (objectsToInclude.CompareTables || objectsToInclude.CompareFunctions || objectsToInclude.CompareProcedures
			|| objectsToInclude.CompareDomains || objectsToInclude.CompareEnums || objectsToInclude.CompareCompositeTypes)
		{
			ObjectReaders.Add(new ObjectReader<PgType>(catalogQueries, "pg_type"));
		}

		if (objectsToInclude.CompareTables)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgClassOrdinaryTable>(catalogQueries, "ordinary tables"),
				new ObjectReader<PgInheritance>(catalogQueries, "pg_inheritance"),
				new ObjectReader<PgOrdinaryTableAttribute>(catalogQueries, "ordinary attributes"),
				new ObjectReader<PgFkReferencedColumn>(catalogQueries, "fk referenced columns"),
				new ObjectReader<RuleTableDependency>(catalogQueries, "rule dependencies"),
				new ObjectReader<SequenceOwnership>(catalogQueries, "sequence ownerships"),
				new ObjectReader<PgPartitionedTable>(catalogQueries, "pg_partitioned_table"),
			]);
			// Partitions are read only when tables are compared as well, because this check sits
			// inside the tables block.
			if (objectsToInclude.IncludePartitions)
				ObjectReaders.Add(new ObjectReader<PgTablePartition>(catalogQueries, "partitions"));
		}

		if (objectsToInclude.CompareViews)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgClassView>(catalogQueries, "views"),
				new ObjectReader<ViewDependency>(catalogQueries, "view dependencies"),
				new ObjectReader<PgViewAttribute>(catalogQueries, "view attributes"),
			]);
		}

		if (objectsToInclude.CompareMaterializedViews)
		{
			ObjectReaders.Add(new ObjectReader<PgClassMaterializedView>(catalogQueries, "materialized views"));
		}

		if (objectsToInclude.CompareTriggers)
		{
			// Two different trigger types are read: one from the V2 namespace and one from the
			// older Catalogs namespace, each with its own query.
			ObjectReaders.Add(new ObjectReader<V2.PgTrigger>(catalogQueries, "triggers"));
			ObjectReaders.Add(new ObjectReader<Catalogs.PgTrigger>(catalogQueries, "pg_trigger"));
		}

		if (objectsToInclude.CompareFunctions || objectsToInclude.CompareProcedures)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgFunctionArgumentType>(catalogQueries, "function argument types"),
				new ObjectReader<V2.PgProc>(catalogQueries, "functions"),
				new ObjectReader<Catalogs.PgProc>(catalogQueries, "pg_proc"),
				new ObjectReader<PgLang>(catalogQueries, "pg_language"),
				new ObjectReader<PgDepend>(catalogQueries, "pg_depend"),
			]);
		}

		if (objectsToInclude.CompareIndexes)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgClassIndex>(catalogQueries, "indexes"),
				new ObjectReader<PgClassIndexAttribute>(catalogQueries, "index attributes"),
				new ObjectReader<PgOpClass>(catalogQueries, "pg_opclass"),
			]);
		}

		if (objectsToInclude.CompareCompositeTypes)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgClassCompositeType>(catalogQueries, "composite types"),
				new ObjectReader<PgClassCompositeTypeAttribute>(catalogQueries, "composite type attributes"),
			]);
		}

		if (objectsToInclude.CompareEnums)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgEnumType>(catalogQueries, "enums"),
				new ObjectReader<PgEnumLabel>(catalogQueries, "enum labels"),
			]);
		}

		if (objectsToInclude.CompareDomains)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgDomainType>(catalogQueries, "domains"),
				new ObjectReader<PgDomainCheckConstraint>(catalogQueries, "domain check constraints"),
			]);
		}

		if (objectsToInclude.CompareConversions)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgConversion>(catalogQueries, "conversions"),
			]);
		}

		if (objectsToInclude.CompareOperatorFamilies)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgOpFamily>(catalogQueries, "pg_opfamily"),
			]);
		}

		if (objectsToInclude.CompareTextSearchParsers)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgTsParser>(catalogQueries, "pg_ts_parser"),
			]);
		}

		if (objectsToInclude.CompareTextSearchTemplates)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgTsTemplate>(catalogQueries, "pg_ts_template"),
			]);
		}

		if (objectsToInclude.CompareTextSearchDictionaries)
		{
			ObjectReaders.AddRange([
				new ObjectReader<V2.PgTsDict>(catalogQueries, "pg_ts_dict"),
			]);
		}

		if (objectsToInclude.CompareTextSearchConfigurations)
		{
			ObjectReaders.AddRange([
				new ObjectReader<V2.PgTsConfig>(catalogQueries, "pg_ts_config"),
			]);
		}

		if (objectsToInclude.CompareStatistics)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgStatisticsTableAttribute>(catalogQueries, "statistics table attributes"),
				new ObjectReader<V2.PgStatisticExt>(catalogQueries, "pg_statistic_ext"),
			]);
		}

		if (objectsToInclude.ComparePolicies)
		{
			ObjectReaders.AddRange([
				new ObjectReader<V2.PgPolicy>(catalogQueries, "pg_policy"),
				new ObjectReader<PgPolicyRole>(catalogQueries, "policy roles"),
			]);
		}

		if (objectsToInclude.CompareCollations)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgCollation>(catalogQueries, "pg_collation"),
			]);
		}

		if (objectsToInclude.CompareSequences)
		{
			ObjectReaders.AddRange([
				new ObjectReader<V2.PgSequence>(catalogQueries, "pg_sequence"),
			]);
		}

		if (objectsToInclude.CompareOperators)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgOperator>(catalogQueries, "pg_operator"),
			]);
		}

		if (objectsToInclude.CompareForeignTables)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgForeignTableInheritance>(catalogQueries, "foreign table inheritances"),
				new ObjectReader<V2.PgForeignTable>(catalogQueries, "foreign tables"),
				new ObjectReader<PgOrdinaryForeignTableAttribute>(catalogQueries, "foreign table attributes"),
			]);
		}

		if (objectsToInclude.CompareAggregates)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgAggregate>(catalogQueries, "pg_aggregate"),
			]);
		}

		if (objectsToInclude.CompareRanges)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgRange>(catalogQueries, "pg_range"),
			]);
		}

		if (objectsToInclude.CompareExtensions)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgExtension>(catalogQueries, "pg_extension"),
			]);
		}

		if (objectsToInclude.CompareRoles)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgRole>(catalogQueries, "pg_role"),
				new ObjectReader<PgAuthMember>(catalogQueries, "pg_auth_members"),
			]);
		}

		if (objectsToInclude.CompareDatabases)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgDatabase>(catalogQueries, "pg_database"),
			]);
		}

		if (objectsToInclude.CompareUserMappings)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgUserMapping>(catalogQueries, "pg_user_mappings"),
			]);
		}

		if (objectsToInclude.ComparePublications)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgPublication>(catalogQueries, "pg_publication"),
				new ObjectReader<PgPublicationRel>(catalogQueries, "pg_publication_rel"),
			]);
		}

		if (objectsToInclude.CompareSubscriptions)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgSubscription>(catalogQueries, "pg_subscription"),
			]);
		}

		if (objectsToInclude.CompareTablespaces)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgTablespace>(catalogQueries, "pg_tablespace"),
			]);
		}

		if (objectsToInclude.CompareForeignServers)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgForeignServer>(catalogQueries, "pg_foreign_server"),
			]);
		}

		if (objectsToInclude.CompareEventTriggers)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgEventTrigger>(catalogQueries, "pg_event_trigger"),
			]);
		}

		if (objectsToInclude.CompareForeignDataWrappers)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgForeignDataWrapper>(catalogQueries, "pg_foreign_data_wrapper"),
			]);
		}

		if (objectsToInclude.CompareAccessMethods)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgAm>(catalogQueries, "pg_am"),
			]);
		}

		if (objectsToInclude.CompareCasts)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgCast>(catalogQueries, "pg_cast"),
			]);
		}

		if (objectsToInclude.CompareSchemas)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgNamespace>(catalogQueries, "pg_namespace"),
			]);
		}

		if (objectsToInclude.CompareSettings)
		{
			ObjectReaders.AddRange([
				new ObjectReader<PgSetting>(catalogQueries, "pg_settings"),
			]);
		}
	}

	public PgCatalog Build(
		DbConnection databaseToSnap,
		Version serverVersion,
		Action<string>? progressReporter = null,
		Func<bool>? shouldCancel = null)
	{
		// A no-op reporter and a never-cancel check stand in for missing callbacks, so the code
		// below can call both without null checks.
		progressReporter ??= s => {};
		shouldCancel ??= () => false;
		
		// The connection's database name is stored here because RemoveSystemObjects later keeps
		// only the pg_database entry with this name.
		var pgCatalog = new PgCatalog { CurrentDatabaseName = databaseToSnap.Database };

		var objectAdder = new ObjectAdder(pgCatalog);
		foreach (var objectReader in ObjectReaders)
		{
			// Cancellation is checked between readers here, and each reader also checks it per
			// row.
			if (shouldCancel())
			{
				progressReporter("Cancelled");
				// A cancelled build returns whatever has been read so far, and RemoveSystemObjects
				// is not run on it.
				return pgCatalog;
			}

			objectReader.Read(
				databaseToSnap,
				serverVersion,
				objectAdder.AddObject,
				progressReporter,
				shouldCancel
			);
		}

		progressReporter("Removing system objects");
		RemoveSystemObjects(pgCatalog);

		progressReporter("Finished reading database");
		return pgCatalog;
	}

	// Relative costs hint used only for partitioning readers across workers.
	// Readers not listed get weight 1. Overestimating never affects correctness.
	private static long WeightHint(string description) => description switch
	{
		"ordinary attributes" => 50,
		"pg_attribute" => 50,
		"pg_constraint" => 12,
		"view attributes" => 8,
		"function argument types" => 6,
		"views" => 6,
		"indexes" => 5,
		"index attributes" => 4,
		"functions" => 4,
		"composite type attributes" => 4,
		"foreign table attributes" => 4,
		"pg_operator" => 3,
		"ordinary tables" => 3,
		"statistics table attributes" => 3,
		_ => 1
	};

	/// <summary>
	/// Splits the readers across workers, each with its own connection, and merges
	/// the per-worker partial catalogs into one.
	/// Falls back to the serial path for degree &lt;= 1 or fewer than two readers.
	/// </summary>
	public PgCatalog BuildParallel(
		Func<DbConnection> connectionFactory,
		Version serverVersion,
		int degree,
		Action<string>? progressReporter = null,
		Func<bool>? shouldCancel = null)
	{
		progressReporter ??= s => { };
		shouldCancel ??= () => false;

		// This path opens a connection, runs Build on it and disposes the connection when Build
		// returns. With one reader there is nothing to split.
		if (degree <= 1 || ObjectReaders.Count <= 1)
		{
			using var connection = connectionFactory();
			connection.Open();
			return Build(connection, serverVersion, progressReporter, shouldCancel);
		}

		// Capping the worker count at the reader count keeps every worker busy. Each weight is at
		// least 1, so the first readers in the ordering each go to a different idle worker.
		degree = Math.Min(degree, ObjectReaders.Count);

		// Greedy weighted assignment: process readers heaviest-first and always
		// feed the currently lightest worker, so the work is balanced across
		// connections.
		var partitions = new List<IObjectReader>[degree];
		var loads = new long[degree];
		for (var i = 0; i < degree; i++) partitions[i] = [];
		// Ties go to the lowest worker index because the comparison is strict. Example with two
		// workers and weights 50, 50, 12, 8: the first 50 goes to worker 0, the second 50 to
		// worker 1, 12 to worker 0 (loads 62 and 50), and 8 to worker 1 (loads 62 and 58).
		foreach (var reader in ObjectReaders.OrderByDescending(r => WeightHint(r.Description)))
		{
			var lightest = 0;
			for (var i = 1; i < degree; i++)
				if (loads[i] < loads[lightest]) lightest = i;
			partitions[lightest].Add(reader);
			loads[lightest] += WeightHint(reader.Description);
		}

		// Lock-wrap progress reports so the callback is not called concurrently
		// from multiple threads.
		var reportLock = new object();
		// Only callbacks made by readers go through this lock. The messages sent after
		// Task.WaitAll use progressReporter directly because the workers have finished by then.
		Action<string> safeReport = msg => { lock (reportLock) progressReporter(msg); };

		var partials = new PgCatalog[degree];
		var errors = new System.Collections.Concurrent.ConcurrentQueue<Exception>();

		var tasks = new Task[degree];
		for (var i = 0; i < degree; i++)
		{
			// Copying the loop variable gives each task its own index. A lambda that captured i
			// itself would see the value it has after the loop ends.
			var idx = i;
			tasks[idx] = Task.Run(() =>
			{
				try
				{
					using var connection = connectionFactory();
					connection.Open();
					// Each worker fills a catalog of its own, so workers never write to shared
					// catalog state.
					var partial = new PgCatalog { CurrentDatabaseName = connection.Database };
					var objectAdder = new ObjectAdder(partial);
					foreach (var reader in partitions[idx])
					{
						// On cancellation the worker stops starting new readers but still stores
						// what it has read.
						if (shouldCancel()) break;
						reader.Read(connection, serverVersion, objectAdder.AddObject, safeReport, shouldCancel);
					}
					// The slot is set only on success, so a worker that threw leaves a null here.
					partials[idx] = partial;
				}
				catch (Exception e)
				{
					// Exceptions are caught inside each task, so Task.WaitAll returns normally and
					// the failures are checked afterwards.
					errors.Enqueue(e);
				}
			});
		}

		Task.WaitAll(tasks);

		// Only the first dequeued worker exception becomes the inner exception, and this check
		// runs before the cancellation check.
		if (errors.TryDequeue(out var error))
			throw new Exception("A parallel snapshot worker failed.", error);

		// When cancelled, the parallel path returns an empty catalog and drops the partial
		// results, which is different from the serial path.
		if (shouldCancel()) return new PgCatalog();

		progressReporter("Merging catalog partitions");
		var nonNull = partials.Where(c => c != null).ToList();
		var merged = PgCatalogMerger.Merge(
			nonNull.Select(c => c.CurrentDatabaseName).FirstOrDefault(n => !string.IsNullOrEmpty(n)) ?? "",
			nonNull);

		progressReporter("Removing system objects");
		RemoveSystemObjects(merged);

		progressReporter("Finished reading database");
		return merged;
	}

	private void RemoveSystemObjects(PgCatalog pgCatalog)
	{
		// Only pg_database entries whose DatName equals the current database name are kept, and
		// the dictionary is rebuilt with the same keys.
		pgCatalog.PgDatabases = pgCatalog.PgDatabases
			.Where(d => d.Value.DatName == pgCatalog.CurrentDatabaseName)
			.ToDictionary(i => i.Key, i => i.Value);
	}
}
