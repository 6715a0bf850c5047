/*
 * Compares foreign servers across the whole source. Every server is read from each side, and
 * pairing and comparison are left to the base builder with no preparers of its own.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class ForeignServerComparisonBuilder : ObjectComparisonBuilder<IForeignServer>
{
    /// <summary>
    /// The attribute marks this constructor obsolete for its callers. It still hands both sources
    /// to the base with no schemas.
    /// </summary>
    [Obsolete("Foreign servers belong to the cluster: compared without a schema.")]
    public ForeignServerComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "foreign servers";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.ForeignServer;

    protected override List<DatabaseObjectCreator<IForeignServer>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetForeignServers();
}
