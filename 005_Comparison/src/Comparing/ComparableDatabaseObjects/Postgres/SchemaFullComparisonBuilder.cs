/*
 * Compares the schemas themselves across each whole source, using only the base builder's steps.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class SchemaFullComparisonBuilder : ObjectComparisonBuilder<ISchema>
{
    public SchemaFullComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "schemas";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Schema;

    /// <summary>
    /// No schema filter applies: the constructor sets none and GetSchemas takes none, so all
    /// schemas are read and pair by name.
    /// </summary>
    protected override List<DatabaseObjectCreator<ISchema>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetSchemas();
}
