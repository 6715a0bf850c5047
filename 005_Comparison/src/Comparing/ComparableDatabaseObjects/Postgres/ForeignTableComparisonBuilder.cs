/*
 * Compares the foreign tables of the given schema on each side. The server each one points at is
 * compared as text, and each foreign table also gets a Table sub-comparison with columns nested
 * beneath it.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class ForeignTableComparisonBuilder : ObjectComparisonBuilder<IForeignTable>
{
    public ForeignTableComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "foreign tables";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.ForeignTable;

    protected override List<DatabaseObjectCreator<IForeignTable>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetForeignTables(schemaNames);

    protected override IEnumerable<IComparisonPreparer<IForeignTable>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // NamesComparer turns ForeignServer into one text per side, so a difference appears only
        // when those texts differ.
        yield return new NamesComparer<IForeignTable>(nameof(IForeignTable.ForeignServer));
        // Table children of each foreign table are compared as a Table sub-comparison, and each of
        // them carries its own Column sub-comparison one level lower.
        yield return Sub<IForeignTable, ITable>(ComparisonObjectType.Table, comparisonOptions,
            Sub<ITable, IColumn>(ComparisonObjectType.Column, comparisonOptions));
    }
}
