/*
 * Compares two sets of database objects and records what differs between them. Comparer<T> takes
 * two sequences of lazy DatabaseObjectCreator wrappers and can drop names with a regex from the
 * options. It then pairs the two sides with an equality comparer and, for each pair, builds the
 * objects and hands a fresh Comparison to its ComparisonPreparer. ComparisonPreparer runs a list
 * of IComparisonPreparer steps in order on that Comparison. PropertiesComparer adds one Difference
 * per differing property, and SubComparisonPreparer, being both a Comparer and a preparer,
 * recurses into a child collection or property and appends the results as sub-comparisons.
 * Cancellation, progress, saving and error handling are callbacks supplied by the caller.
 */
using Comparison.Comparers;
using Comparison.Difference;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Utils;

namespace Comparison.Comparers
{
    /// <summary>
    /// Per-object-type switches for a comparison run; most default to true, while roles, databases,
    /// partitions and tablespaces default to false.
    /// </summary>
    public class ObjectTypeFilterOptions
    {
        // Core objects
        public bool CompareTables { get; set; } = true;
        public bool CompareViews { get; set; } = true;
        public bool CompareMaterializedViews { get; set; } = true;
        public bool CompareTriggers { get; set; } = true;
        public bool CompareFunctions { get; set; } = true;
        public bool CompareProcedures { get; set; } = true;
        public bool CompareIndexes { get; set; } = true;
        public bool CompareSchemas { get; set; } = true;

        // Type objects
        public bool CompareCompositeTypes { get; set; } = true;
        public bool CompareEnums { get; set; } = true;
        public bool CompareDomains { get; set; } = true;

        // Database objects
        public bool CompareExtensions { get; set; } = true;
        public bool CompareAccessMethods { get; set; } = true;
        public bool CompareCasts { get; set; } = true;
        public bool CompareConversions { get; set; } = true;
        public bool CompareEventTriggers { get; set; } = true;
        public bool CompareForeignDataWrappers { get; set; } = true;
        public bool CompareOperatorFamilies { get; set; } = true;
        public bool CompareForeignServers { get; set; } = true;
        public bool CompareTextSearchParsers { get; set; } = true;
        public bool CompareTextSearchTemplates { get; set; } = true;
        public bool CompareTextSearchDictionaries { get; set; } = true;
        public bool CompareTextSearchConfigurations { get; set; } = true;
        public bool CompareUserMappings { get; set; } = true;
        public bool ComparePublications { get; set; } = true;
        public bool CompareSubscriptions { get; set; } = true;
        public bool ComparePolicies { get; set; } = true;
        public bool CompareCollations { get; set; } = true;
        public bool CompareSequences { get; set; } = true;
        public bool CompareStatistics { get; set; } = true;
        public bool CompareOperators { get; set; } = true;
        public bool CompareForeignTables { get; set; } = true;
        public bool CompareAggregates { get; set; } = true;
        public bool CompareRanges { get; set; } = true;
        public bool CompareSettings { get; set; } = true;
        /// <summary>
        /// These flags have no initializer, so they stay false unless a caller turns them on.
        /// </summary>
        public bool CompareRoles { get; set; }
        public bool CompareDatabases { get; set; }

        // Partitions
        public bool IncludePartitions { get; set; }

        public bool CompareTablespaces { get; set; }
    }

    /// <summary>
    /// Composite preparer: it owns an ordered list of child preparers and runs each on the same
    /// Comparison, so their differences accumulate on one object.
    /// </summary>
    public class ComparisonPreparer<TComparisonObject> : IComparisonPreparer<TComparisonObject> where TComparisonObject : DatabaseObjects.INameable
    {
        /// <summary>
        /// Null options or a null preparer array are replaced with defaults. Explicit preparers
        /// come first in the list and the property comparers from the options are appended after
        /// them. ContextKey stays null and IsSubObject false, so name filtering in Comparer falls
        /// back to the type's display name and may use the "*" wildcard.
        /// </summary>
        public ComparisonPreparer(ComparisonOptions comparisonOptions = null, params IComparisonPreparer<TComparisonObject>[] comparisonPreparers)
        {
            comparisonOptions = comparisonOptions ?? new ComparisonOptions();
            comparisonPreparers = comparisonPreparers ?? new IComparisonPreparer<TComparisonObject>[] { };
            ComparisonPreparers = new List<IComparisonPreparer<TComparisonObject>>(comparisonPreparers);
            ComparisonPreparers.AddRange(comparisonOptions.GetPropertyComparers<TComparisonObject>());
            Options = comparisonOptions;
        }

        /// <summary>
        /// Used for nested comparisons: setting ContextKey and IsSubObject makes Comparer look up
        /// only the filter for this key, never the "*" wildcard.
        /// </summary>
        public ComparisonPreparer(ComparisonOptions comparisonOptions, string contextKey, params IComparisonPreparer<TComparisonObject>[] comparisonPreparers)
        {
            comparisonOptions = comparisonOptions ?? new ComparisonOptions();
            comparisonPreparers = comparisonPreparers ?? new IComparisonPreparer<TComparisonObject>[] { };
            ComparisonPreparers = new List<IComparisonPreparer<TComparisonObject>>(comparisonPreparers);
            ComparisonPreparers.AddRange(comparisonOptions.GetPropertyComparers<TComparisonObject>());
            Options = comparisonOptions;
            ContextKey = contextKey;
            IsSubObject = true;
        }

        public ComparisonOptions Options { get; }
        public string ContextKey { get; }
        public bool IsSubObject { get; }
        private List<IComparisonPreparer<TComparisonObject>> ComparisonPreparers { get; }

        /// <summary>
        /// Order matters only in that every preparer adds to the same comparison in list order; an
        /// exception from one stops the rest for that comparison.
        /// </summary>
        public void Prepare(global::Comparison.Comparison<TComparisonObject> comparison)
        {
            foreach (var preparer in ComparisonPreparers)
                preparer.Prepare(comparison);
        }
    }

    public class Comparer<T> where T : DatabaseObjects.INameable
    {
        public Comparer(Cluster.ComparisonObjectType comparisonObjectType, ComparisonPreparer<T> comparisonPreparer)
        {
            ComparisonObjectType = comparisonObjectType ?? throw new ArgumentNullException(nameof(comparisonObjectType));
            ComparisonPreparer = comparisonPreparer ?? throw new ArgumentNullException(nameof(comparisonPreparer));
        }

        protected Cluster.ComparisonObjectType ComparisonObjectType { get; }
        private ComparisonPreparer<T> ComparisonPreparer { get; }
        /// <summary>
        /// Overwritten on every ProcessPairs call, so it only ever holds the most recent batch of
        /// pairs.
        /// </summary>
        private List<Tuple<DatabaseObjectCreator<T>, DatabaseObjectCreator<T>>> PairedObjects { get; set; }

        /// <summary>
        /// Either argument may be default when an object exists on one side only; the preparers see
        /// that as a null X or Y.
        /// </summary>
        public global::Comparison.Comparison<T> Compare(T x, T y)
        {
            var comparison = new global::Comparison.Comparison<T>(x, y) { ComparisonObjectType = ComparisonObjectType };
            ComparisonPreparer.Prepare(comparison);
            return comparison;
        }

        /// <summary>
        /// Filters, pairs, post-processes and then compares each pair, reporting through the
        /// callbacks; the objects themselves are only built inside ProcessPairs.
        /// </summary>
        public void Compare(
            IEnumerable<DatabaseObjectCreator<T>> xObjects, IEnumerable<DatabaseObjectCreator<T>> yObjects,
            Action<string> progressReporter = null, Action<global::Comparison.Comparison> saveComparison = null,
            bool includeSchemaNameWhenPairingObjects = true, Func<bool> shouldCancel = null,
            // for some things (constraints, etc) we need to pair all similarly named things eg constraints that start with 'fk' (foreign keys)
            Action<List<Tuple<DatabaseObjectCreator<T>, DatabaseObjectCreator<T>>>, bool> postPairingAction = null,
            Action<Exception> onException = null
            )
        {
            // No-op defaults so the code below can call these delegates without null checks.
            progressReporter = progressReporter ?? (s => { });
            shouldCancel = shouldCancel ?? (() => false);
            postPairingAction = postPairingAction ?? ((a, b) => { });
            var pairer = new Pairer();
            var nameComparer = GetObjectNameComparer(includeSchemaNameWhenPairingObjects);

            // Filter objects BEFORE pairing so that excluded objects never appear in the
            // result set.
            var filteredX = xObjects;
            var filteredY = yObjects;

            // Options is read with a null-conditional, so a preparer without options simply skips
            // filtering.
            var filters = ComparisonPreparer.Options?.NameFilters;
            if (filters != null && filters.Count > 0)
            {
                // The explicit context key wins over the display name. Example: a sub-object key
                // "Table.Columns" with no entry of its own gets no filter at all, even if "*" is
                // present, because IsSubObject blocks the fallback.
                var contextKey = ComparisonPreparer.ContextKey
                    ?? ComparisonObjectType.DisplayName;
                // Prefer context-specific filter ("Table", "Function", etc.). Fall back to wildcard
                // "*" unless this is a sub-object comparer (e.g. "Table.Columns").
                if (!filters.TryGetValue(contextKey, out var nameFilter) && !ComparisonPreparer.IsSubObject)
                    filters.TryGetValue("*", out nameFilter);

                // A missing filter or a null or empty pattern leaves both sides unfiltered.
                if (!string.IsNullOrEmpty(nameFilter?.Pattern))
                {
                    Regex nameRegex;
                    // An invalid pattern is swallowed and treated as no filter, so the run
                    // continues with every object included.
                    try { nameRegex = new Regex(nameFilter.Pattern, RegexOptions.IgnoreCase); }
                    catch (RegexParseException) { nameRegex = null; }

                    if (nameRegex != null)
                    {
                        // The same rule is applied to both sides so pairing stays consistent.
                        // Example: pattern "^tmp_" with Include false drops "tmp_orders" from X
                        // and Y alike, and it never shows up as one-sided. The Where calls are
                        // deferred and run when the pairer enumerates them.
                        if (nameFilter.Include)
                        {
                            filteredX = xObjects.Where(x => nameRegex.IsMatch(x.Name));
                            filteredY = yObjects.Where(y => nameRegex.IsMatch(y.Name));
                        }
                        else
                        {
                            filteredX = xObjects.Where(x => !nameRegex.IsMatch(x.Name));
                            filteredY = yObjects.Where(y => !nameRegex.IsMatch(y.Name));
                        }
                    }
                }
            }

            // Materialized so postPairingAction can inspect or rewrite the list before any pair is
            // processed.
            var pairedObjects = pairer
                .Pair(filteredX, filteredY, nameComparer)
                .ToList();

            // Runs after pairing and before any object is built, so changes it makes to the list
            // decide which pairs are compared.
            postPairingAction(pairedObjects, includeSchemaNameWhenPairingObjects);

            ProcessPairs(pairedObjects, shouldCancel, progressReporter, saveComparison, onException);
        }

        private void ProcessPairs(List<Tuple<DatabaseObjectCreator<T>, DatabaseObjectCreator<T>>> pairs, Func<bool> shouldCancel, Action<string> progressReporter, Action<global::Comparison.Comparison> saveComparison, Action<Exception> onException = null)
        {
            if (onException == null)
                onException = e => { };

            // Copied so the stored list is independent of the caller's list.
            PairedObjects = pairs.ToList();

            foreach (var pair in PairedObjects)
            {
                // Cancellation is checked before each pair; comparisons already passed to
                // saveComparison are kept.
                if (shouldCancel())
                    return;


                // Uses whichever side exists, since one side is null for unmatched objects.
                progressReporter($"Comparing  {pair.Item1?.Name ?? pair.Item2?.Name}");

                try
                {
                    // This is where the lazy factories run; a missing side becomes default, so the
                    // comparison is one-sided.
                    var result = Compare(
                        pair.Item1 == null ? default : pair.Item1.CreateObject(),
                        pair.Item2 == null ? default : pair.Item2.CreateObject()
                    );
                    saveComparison(result);
                }
                catch (Exception ex)
                {
                    // The failure is wrapped with the object type and name and passed on, and the
                    // loop continues with the next pair instead of aborting the whole run.
                    var message = $"Comparing {ComparisonObjectType?.DisplayName} {(pair.Item1?.Name ?? pair.Item2?.Name)} failed with error: {ex.Message}";
                    onException(new Exception(message, ex));
                }
            }
        }

        /// <summary>
        /// Primary key constraints are always paired by TypeComparer, whatever the
        /// includeSchemaName flag says; every other type pairs by fully qualified name or by bare
        /// name.
        /// </summary>
        private IEqualityComparer<DatabaseObjectCreator<T>> GetObjectNameComparer(bool includeSchemaName = true)
        {
            if (typeof(T) == typeof(DatabaseObjects.IPrimaryKeyConstraint))
                return new TypeComparer<DatabaseObjectCreator<T>>();

            return includeSchemaName
                ? (IEqualityComparer<DatabaseObjectCreator<T>>)new FullyQualifiedNameComparer<DatabaseObjectCreator<T>>()
                : (IEqualityComparer<DatabaseObjectCreator<T>>)new NameComparer<DatabaseObjectCreator<T>>();
        }

        /// <summary>
        /// Single-pair variant: unlike ProcessPairs it has no try/catch, so a failure in object
        /// creation or preparation reaches the caller.
        /// </summary>
        public void Compare(DatabaseObjectCreator<T> xObject, DatabaseObjectCreator<T> yObject, Action<string> progressReporter = null, Action<global::Comparison.Comparison> saveComparison = null, Func<bool> shouldCancel = null)
        {
            progressReporter ??= s => { };
            shouldCancel ??= () => false;

            if (shouldCancel()) return;

            progressReporter($"Comparing  {xObject?.Name ?? yObject?.Name}");

            var comparison = Compare(xObject == null ? default : xObject.CreateObject(), yObject == null ? default : yObject.CreateObject());
            saveComparison(comparison);
        }
    }





    /// <summary>
    /// Lazy wrapper that carries Name and SchemaName for filtering and pairing while postponing the
    /// cost of building the real object. Both names start as empty strings and are meant to be set
    /// by the creator's caller.
    /// </summary>
    public class DatabaseObjectCreator<T> : DatabaseObjects.INameable
    {
        private readonly Func<T> m_CreateObject;
        public DatabaseObjectCreator(Func<T> createObject)
        {
            this.m_CreateObject = createObject;
            SchemaName = Name = string.Empty;
        }

        public string Name { get; set; }
        public string SchemaName { get; set; }

        /// <summary>
        /// Only the names are available before creation; reading or writing Oid or Comment throws.
        /// </summary>
        public uint Oid { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string Comment { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        /// <summary>
        /// Calls the factory every time; nothing is cached, so two calls may build two objects.
        /// </summary>
        public T CreateObject()
        {
            return m_CreateObject();
        }
    }

    /// <summary>
    /// Bridges a parent comparison to its children: it is an IComparisonPreparer of the parent type
    /// that runs Comparer logic on child objects pulled from the parent by reflection.
    /// </summary>
    public class SubComparisonPreparer<ComparisonType, SubComparisonType> : Comparer<SubComparisonType>, IComparisonPreparer<ComparisonType> where ComparisonType : DatabaseObjects.INameable where SubComparisonType : DatabaseObjects.INameable
    {
        /// <summary>
        /// Uses a default preparer with no context key, so this child comparison is not treated as
        /// a sub-object for name filtering.
        /// </summary>
        public SubComparisonPreparer(Cluster.ComparisonObjectType comparisonObject) : base(comparisonObject, new ComparisonPreparer<SubComparisonType>())
        {
            m_PropertiesOfComparisonType = GetPublicProperties(typeof(ComparisonType));
        }

        public SubComparisonPreparer(Cluster.ComparisonObjectType comparisonObject, params IComparisonPreparer<SubComparisonType>[] comparisonPreparers)
            : base(comparisonObject, new ComparisonPreparer<SubComparisonType>(new ComparisonOptions(), comparisonPreparers))
        {
            m_PropertiesOfComparisonType = GetPublicProperties(typeof(ComparisonType));
        }

        /// <summary>
        /// The context key drops the first character of the parent type's name and appends the
        /// display name; for example, a parent type ITable with display name "Columns" gives
        /// "Table.Columns". Schema names are ignored when pairing children whenever the options
        /// contain any paired schemas.
        /// </summary>
        public SubComparisonPreparer(Cluster.ComparisonObjectType comparisonObject, ComparisonOptions comparisonOptions, params IComparisonPreparer<SubComparisonType>[] comparisonPreparers)
            : base(comparisonObject, new ComparisonPreparer<SubComparisonType>(comparisonOptions, $"{typeof(ComparisonType).Name.Substring(1)}.{comparisonObject.DisplayName}", comparisonPreparers))
        {
            m_PropertiesOfComparisonType = GetPublicProperties(typeof(ComparisonType));
            IgnoreSchemaNames = comparisonOptions.PairedSchemas?.Count > 0;
        }

        /// <summary>
        /// Computed once per instance and reused for every parent in both GetObjectProperty calls.
        /// </summary>
        private readonly IEnumerable<PropertyInfo> m_PropertiesOfComparisonType;
        private bool IgnoreSchemaNames { get; }

        /// <summary>
        /// Children from X and Y are paired and compared, and each result is appended to the
        /// parent's SubComparisons instead of being saved on its own.
        /// </summary>
        public void Prepare(global::Comparison.Comparison<ComparisonType> comparison)
        {
            Compare(
                GetObjectProperty(comparison.X), GetObjectProperty(comparison.Y),
                saveComparison: c => comparison.SubComparisons.Add(c),
                includeSchemaNameWhenPairingObjects: !IgnoreSchemaNames
            );
        }

        /// <summary>
        /// Prefers the first property typed exactly List of the child type; otherwise it uses the
        /// first property of the child type itself as a single item. A null parent, or a null
        /// value, gives an empty list, so the other side's children come out one-sided.
        /// </summary>
        private IEnumerable<DatabaseObjectCreator<SubComparisonType>> GetObjectProperty(ComparisonType obj)
        {
            var items = new List<DatabaseObjectCreator<SubComparisonType>>();
            if (obj == null) return items;

            var collection = m_PropertiesOfComparisonType.FirstOrDefault(p => p.PropertyType == typeof(List<SubComparisonType>));
            if (collection == null)
            {
                var property = m_PropertiesOfComparisonType
                    .FirstOrDefault(p => p.PropertyType == typeof(SubComparisonType));

                if (property != null)
                {
                    var valueOfProperty = (SubComparisonType)property.GetValue(obj);
                    if (valueOfProperty != null)
                        items.Add(new DatabaseObjectCreator<SubComparisonType>(() => valueOfProperty)
                        {
                            Name = valueOfProperty.Name,
                            SchemaName = valueOfProperty.SchemaName,
                        });
                }

                return items;
            }

            // A null collection value fails this type test and yields no items.
            if (collection.GetValue(obj) is IEnumerable<SubComparisonType> enumerable)
            {
                foreach (var val in enumerable)
                    items.Add(new DatabaseObjectCreator<SubComparisonType>(() => val)
                    {
                        Name = val.Name,
                        SchemaName = val.SchemaName,
                    });
            }

            return items;
        }

        /// <summary>
        /// Type.GetProperties on an interface omits members of its base interfaces, so those are
        /// added explicitly; class types already include inherited public properties.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetPublicProperties(Type type)
        {
            if (!type.GetTypeInfo().IsInterface)
                return type.GetProperties();

            return new Type[] { type }.Concat(type.GetInterfaces()).SelectMany(i => i.GetProperties()).ToArray();
        }
    }



    /// <summary>
    /// Compares every public property of T whose type is TProperty or assignable to it, recording a
    /// Difference for each one that is not identical.
    /// </summary>
    public class PropertiesComparer<T, TProperty> : IComparisonPreparer<T> where T : DatabaseObjects.INameable
    {

        // Cache for property accessors to avoid repeated reflection
        private static readonly ConcurrentDictionary<PropertyInfo, Func<object, object>> s_AccessorCache =
            new ConcurrentDictionary<PropertyInfo, Func<object, object>>();

        /// <summary>
        /// Without an ignore function, Oid, Name and SchemaName are skipped, because pairing
        /// already matched on the names. The property list and accessor list are built once here
        /// and kept parallel by index.
        /// </summary>
        public PropertiesComparer(
            Func<string, bool> ignoreFunc = null,
            Func<object, object, DiffStatus> compareFunc = null)
        {
            Ignore = ignoreFunc ?? (p => p == nameof(DatabaseObjects.INameable.Oid)
                                     || p == nameof(DatabaseObjects.INameable.Name)
                                     || p == nameof(DatabaseObjects.INameable.SchemaName));

            Compare = compareFunc ?? DefaultFieldCompare;

            // Initialize properties to compare
            m_PropertiesToCompare = PropertiesToCompare()
                .Where(p => !Ignore(p.Name))
                .ToList();

            // Create cached accessors
            m_AccessorsToCompare = m_PropertiesToCompare
                .Select(GetAccessor)
                .ToList();
        }

        private Func<string, bool> Ignore { get; set; }
        private Func<object, object, DiffStatus> Compare { get; set; }

        /// <summary>
        /// Same length and order as the accessor list; Prepare relies on matching indexes.
        /// </summary>
        private List<PropertyInfo> m_PropertiesToCompare;
        private List<Func<object, object>> m_AccessorsToCompare;

        /// <summary>
        /// A null side reads as a null value for every property, so under the default compare each
        /// non-null property on the other side is reported as present on one side only.
        /// </summary>
        public void Prepare(Comparison<T> comparison)
        {
            for (int i = 0; i < m_PropertiesToCompare.Count; i++)
            {
                var p = m_PropertiesToCompare[i];
                var accessor = m_AccessorsToCompare[i];

                object xValue = comparison.X == null ? null : accessor(comparison.X);
                object yValue = comparison.Y == null ? null : accessor(comparison.Y);
                var comparisonResult = Compare(xValue, yValue);

                // Identical values add nothing; only changed or one-sided values become
                // differences, named after the property.
                if (comparisonResult != DiffStatus.Identical)
                {
                    comparison.Add(new Difference.Difference<T>(comparison, p.Name)
                    {
                        XValue = xValue,
                        YValue = yValue,
                        Status = comparisonResult,
                    });
                }
            }
        }

        /// <summary>
        /// The cache is static, so accessors are shared by every instance of the same closed
        /// generic type instead of being compiled again per constructor call.
        /// </summary>
        private static Func<object, object> GetAccessor(PropertyInfo property)
        {
            return s_AccessorCache.GetOrAdd(property, BuildAccessor);
        }

        /// <summary>
        /// Compiles a delegate that casts the object to the property's declaring type, reads the
        /// property, and boxes the result. Casting to the declaring type lets properties found on
        /// base interfaces work against the concrete object.
        /// </summary>
        private static Func<object, object> BuildAccessor(PropertyInfo property)
        {
            var parameter = Expression.Parameter(typeof(object), "instance");

            // Build expression tree: (object)((TDeclaring)instance).Property
            return Expression.Lambda<Func<object, object>>(
                Expression.Convert(
                    Expression.Property(
                        Expression.Convert(parameter, property.DeclaringType),
                        property),
                    typeof(object)),
                parameter).Compile();
        }

        /// <summary>
        /// A fresh sentinel stands in for null so one Equals call covers every case. Both null: the
        /// sentinel equals itself, so Identical. x null and y 5: the sentinel does not equal 5 and
        /// x is the sentinel, so OnlyInY. The left value's Equals decides, so types that do not
        /// override it are compared by reference.
        /// </summary>
        private static DiffStatus DefaultFieldCompare(object x, object y)
        {
            var nullSentinel = new object();

            var xOrSentinel = x ?? nullSentinel;
            var yOrSentinel = y ?? nullSentinel;

            if (xOrSentinel.Equals(yOrSentinel)) return DiffStatus.Identical;
            if (xOrSentinel == nullSentinel) return DiffStatus.OnlyInY;
            if (yOrSentinel == nullSentinel) return DiffStatus.OnlyInX;
            return DiffStatus.Different;
        }


        private IEnumerable<PropertyInfo> PropertiesToCompare()
        {
            return GetPublicProperties(typeof(T)).Where(p => PropertyCanBeCompared(p));
        }

        /// <summary>
        /// Assignability widens the match: with TProperty object every property qualifies, while
        /// with string only string properties do.
        /// </summary>
        private bool PropertyCanBeCompared(PropertyInfo p)
        {
            return p.PropertyType == typeof(TProperty)
                || typeof(TProperty).IsAssignableFrom(p.PropertyType);
        }

        /// <summary>
        /// Same lookup as in SubComparisonPreparer but left deferred; it is enumerated once in the
        /// constructor through ToList.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetPublicProperties(Type type)
        {
            if (!type.GetTypeInfo().IsInterface)
                return type.GetProperties();

            return new Type[] { type }
                .Concat(type.GetInterfaces())
                .SelectMany(i => i.GetProperties());
        }
    }
}
