/*
 * Compares the extensions of the given schema on each side with the base builder's steps alone:
 * the options' property comparers, plus privileges unless they are ignored.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class ExtensionFullComparisonBuilder : ObjectComparisonBuilder<IExtension>
{
    public ExtensionFullComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "extensions";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Extension;

    /// <summary>
    /// The base passes null here when its schema is empty, and a one-name list otherwise.
    /// </summary>
    protected override List<DatabaseObjectCreator<IExtension>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetExtensions(schemaNames);
}
