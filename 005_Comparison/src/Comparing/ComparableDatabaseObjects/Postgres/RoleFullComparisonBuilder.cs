/*
 * Compares the roles read from each whole source, with no schema filter, and compares the members
 * of each role as child objects.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class RoleFullComparisonBuilder : ObjectComparisonBuilder<IRole>
{
    public RoleFullComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "roles";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Role;

    protected override List<DatabaseObjectCreator<IRole>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetRoles();

    protected override IEnumerable<IComparisonPreparer<IRole>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // Role members form a RoleMember sub-comparison under each role pair. Privileges are added
        // by the base builder, as for every kind, unless the options ignore them.
        yield return Sub<IRole, RoleMember>(ComparisonObjectType.RoleMember, comparisonOptions);
    }
}
