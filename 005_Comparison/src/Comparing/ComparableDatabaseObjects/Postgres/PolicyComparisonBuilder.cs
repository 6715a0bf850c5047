/*
 * Compares the policies of the given schema on each side. It adds a text comparison of the table
 * each policy is on and of the roles it applies to.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class PolicyComparisonBuilder : ObjectComparisonBuilder<IPolicy>
{
    public PolicyComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "policies";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Policy;

    protected override List<DatabaseObjectCreator<IPolicy>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetPolicies(schemaNames);

    protected override IEnumerable<IComparisonPreparer<IPolicy>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // Each property becomes one text per side. A list such as ToRoles is joined with ', ' in
        // its order, so the same roles listed in another order count as a difference.
        yield return new NamesComparer<IPolicy>(nameof(IPolicy.Table), nameof(IPolicy.ToRoles));
    }
}
