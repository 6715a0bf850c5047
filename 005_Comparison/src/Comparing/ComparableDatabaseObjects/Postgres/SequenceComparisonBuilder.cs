/*
 * Compares the sequences of the given schema on each side. It adds a PropertiesComparer typed on
 * long and a text comparison of the column that owns each sequence.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class SequenceComparisonBuilder : ObjectComparisonBuilder<ISequence>
{
    public SequenceComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "sequences";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Sequence;

    protected override List<DatabaseObjectCreator<ISequence>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetSequences(schemaNames);

    protected override IEnumerable<IComparisonPreparer<ISequence>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        yield return new PropertiesComparer<ISequence, long>();
        // OwnedByColumn is written as text per side. A null owner on one side leaves that side
        // null, and the difference takes OnlyInX or OnlyInY.
        yield return new NamesComparer<ISequence>(nameof(ISequence.OwnedByColumn));
    }
}
