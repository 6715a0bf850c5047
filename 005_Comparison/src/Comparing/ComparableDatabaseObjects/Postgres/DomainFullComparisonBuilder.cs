/*
 * Compares the domains of the given schema on each side, or of all schemas when it is empty. The
 * base builder reads, pairs and compares them, and adds privileges unless the options ignore them.
 * Each domain pair also compares its check constraints.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class DomainFullComparisonBuilder : ObjectComparisonBuilder<IDomain>
{
    public DomainFullComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "domains";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Domain;

    protected override List<DatabaseObjectCreator<IDomain>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetDomains(schemaNames);

    protected override IEnumerable<IComparisonPreparer<IDomain>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // The only preparer of its own: check constraints become CheckConstraint children of each
        // domain pair, compared with the domains' own options.
        yield return Sub<IDomain, ICheckConstraint>(ComparisonObjectType.CheckConstraint, comparisonOptions);
    }
}
