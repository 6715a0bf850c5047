/*
 * Compares the tables of the given schema on each side with the widest set of sub-comparisons:
 * columns with their attribute options and privileges, parent tables, constraints, partitions,
 * partitioning options, rules and storage parameters. When a querier is given, tables it reports
 * as renamed are paired with their old name in PairObjects. If the options also ignore names, a
 * Name text comparison is added.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using ScriptPlanning;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class TableFullComparisonBuilder : ObjectComparisonBuilder<ITable>
{
    /// <summary>
    /// May be null. In that case no rename pairing happens and no Name comparison is added.
    /// </summary>
    private readonly IComparisonModelsQuerier m_ComparisonModelsQuerier;

    public TableFullComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema,
        IComparisonModelsQuerier comparisonModelsQuerier) : base(x, y, xSchema, ySchema)
    {
        m_ComparisonModelsQuerier = comparisonModelsQuerier;
    }

    public override string Description => "tables";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Table;

    protected override List<DatabaseObjectCreator<ITable>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetTables(schemaNames);

    protected override IEnumerable<IComparisonPreparer<ITable>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // The server stamps every column with an attribute option pg_attver of its own, which differs from one
        // database to the next: it is left out unless the caller filters attribute options himself.
        var attributeOptionOptions = comparisonOptions.ShallowCopy();
        // Builds a new dictionary, so the filter added below reaches only the attribute-option
        // sub-comparison and leaves comparisonOptions.NameFilters untouched. Null filters start
        // from an empty dictionary.
        attributeOptionOptions.NameFilters = new Dictionary<string, NameFilter>(comparisonOptions.NameFilters ?? new());
        // TryAdd keeps any filter the caller already set under this key. The anchored pattern
        // matches the name pg_attver exactly, not pg_attver2.
        attributeOptionOptions.NameFilters.TryAdd("Column.Attribute option", new NameFilter { Pattern = "^pg_attver$", Include = false });

        var columnPreparers = new List<IComparisonPreparer<IColumn>>
        {
            Sub<IColumn, IAttributeOption>(ComparisonObjectType.AttributeOption, attributeOptionOptions)
        };
        // Column privileges follow the same flag that decides table privileges in Build.
        if (!comparisonOptions.IgnorePrivileges)
            columnPreparers.Add(Privileges<IColumn>(comparisonOptions));

        // Columns carry their attribute options and, when kept, their privileges as nested
        // preparers.
        yield return Sub<ITable, IColumn>(ComparisonObjectType.Column, comparisonOptions, columnPreparers.ToArray());
        yield return Sub<ITable, IParentTableName>(ComparisonObjectType.ParentTable, comparisonOptions);
        yield return Sub<ITable, ICheckConstraint>(ComparisonObjectType.CheckConstraint, comparisonOptions);
        // Unique constraints, like the primary keys next, nest their column names and storage
        // parameters as child comparisons.
        yield return Sub<ITable, IUniqueConstraint>(ComparisonObjectType.UniqueConstraint, comparisonOptions,
            Sub<IUniqueConstraint, IColumnName>(ComparisonObjectType.ColumnName, comparisonOptions),
            Sub<IUniqueConstraint, IStorageParameter>(ComparisonObjectType.StorageParameter, comparisonOptions));
        yield return Sub<ITable, IPrimaryKeyConstraint>(ComparisonObjectType.PrimaryKeyConstraint, comparisonOptions,
            Sub<IPrimaryKeyConstraint, IColumnName>(ComparisonObjectType.ColumnName, comparisonOptions),
            Sub<IPrimaryKeyConstraint, IStorageParameter>(ComparisonObjectType.StorageParameter, comparisonOptions));
        // Foreign key columns are compared as ordered text, so (a, b) against (b, a) is a
        // difference.
        yield return Sub<ITable, IForeignKeyConstraint>(ComparisonObjectType.ForeignKeyConstraint, comparisonOptions,
            new NamesComparer<IForeignKeyConstraint>(nameof(IForeignKeyConstraint.Columns), nameof(IForeignKeyConstraint.ReferencedColumns)));
        yield return Sub<ITable, IPartition>(ComparisonObjectType.TablePartition, comparisonOptions);
        // Partition key column names are compared as ordered text in the same way.
        yield return Sub<ITable, IPartitionedTableOptions>(ComparisonObjectType.PartitionedTableOptions, comparisonOptions,
            new NamesComparer<IPartitionedTableOptions>(nameof(IPartitionedTableOptions.ColumnNames)));
        yield return Sub<ITable, IRuleName>(ComparisonObjectType.Rule, comparisonOptions);
        yield return Sub<ITable, IStorageParameter>(ComparisonObjectType.StorageParameter, comparisonOptions);

        // A table paired with its former name carries the Name difference that the rename planner reads.
        if (m_ComparisonModelsQuerier != null && comparisonOptions.IgnoreName)
            yield return new NamesComparer<ITable>(nameof(ITable.Name));
    }

    // Tables that the querier knows as renamed pair with their old name, instead of standing as one only in X
    // and one only in Y.
    protected override void PairObjects(List<Tuple<DatabaseObjectCreator<ITable>, DatabaseObjectCreator<ITable>>> pairs, bool includeSchemaName)
    {
        // Without a querier, the pairs from the base stay as they are.
        if (m_ComparisonModelsQuerier == null)
            return;

        // A null list from the querier counts as no renames.
        foreach (var renamed in m_ComparisonModelsQuerier.GetRenamedObjects() ?? new List<RenamedObject>())
        {
            // A null Item2 marks a table found only in X. The schema must match too, except when
            // two differently named schemas are compared and includeSchemaName is false.
            var onlyInX = pairs.FirstOrDefault(p => p.Item2 == null && p.Item1.Name == renamed.XName
                                                    && (!includeSchemaName || p.Item1.SchemaName == renamed.XSchema));
            var onlyInY = pairs.FirstOrDefault(p => p.Item1 == null && p.Item2.Name == renamed.YName
                                                    && (!includeSchemaName || p.Item2.SchemaName == renamed.YSchema));
            // A rename whose tables are missing, or are already paired on both sides, is skipped.
            if (onlyInX == null || onlyInY == null)
                continue;

            // Example: (orders_old, null) and (null, orders), with XName orders_old and YName
            // orders, become one pair (orders_old, orders) at the first tuple's position. The
            // second tuple is then removed.
            pairs[pairs.IndexOf(onlyInX)] = Tuple.Create(onlyInX.Item1, onlyInY.Item2);
            pairs.Remove(onlyInY);
        }
    }
}
