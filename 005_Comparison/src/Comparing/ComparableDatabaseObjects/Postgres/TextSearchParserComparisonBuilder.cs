/*
 * Supplies text search parsers to the generic object comparison: each side's parsers are read with
 * GetTextSearchParsers for the schema names it is given, and the builder labels them with its
 * description and object type.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class TextSearchParserComparisonBuilder : ObjectComparisonBuilder<ITextSearchParser>
{
    public TextSearchParserComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "text search parsers";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.TextSearchParser;

    protected override List<DatabaseObjectCreator<ITextSearchParser>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetTextSearchParsers(schemaNames);
}
