/*
 * Compares the tablespaces read from each whole source, without schemas, using only the base
 * builder's property and privilege comparison.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class TablespaceComparisonBuilder : ObjectComparisonBuilder<ITableSpace>
{
    public TablespaceComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "tablespaces";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.TableSpace;

    /// <summary>
    /// GetTablespaces takes no schema list, and schemaNames arrives null from the two-argument
    /// constructor.
    /// </summary>
    protected override List<DatabaseObjectCreator<ITableSpace>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetTablespaces();
}
