/*
 * Compares the text search dictionaries of the given schema on each side. The base builder does
 * all of the reading, pairing and comparing.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class TextSearchDictionaryComparisonBuilder : ObjectComparisonBuilder<ITextSearchDictionary>
{
    public TextSearchDictionaryComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "text search dictionaries";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.TextSearchDictionary;

    /// <summary>
    /// The schema list is either null, for an empty schema, or holds the single schema given to the
    /// constructor.
    /// </summary>
    protected override List<DatabaseObjectCreator<ITextSearchDictionary>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetTextSearchDictionaries(schemaNames);
}
