/*
 * Compares the operators of the given schema on each side. The objects an operator refers to
 * (Function, LeftType, RightType, Negator, Commutator, Restrict and Join) are compared as names
 * written as text.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class OperatorComparisonBuilder : ObjectComparisonBuilder<IOperator>
{
    public OperatorComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "operators";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Operator;

    protected override List<DatabaseObjectCreator<IOperator>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetOperators(schemaNames);

    protected override IEnumerable<IComparisonPreparer<IOperator>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // Each of the seven properties gives its own difference. A name is written as schema.name,
        // or as name alone when the schema is empty. A null on one side marks that property
        // OnlyInX or OnlyInY.
        yield return new NamesComparer<IOperator>(nameof(IOperator.Function), nameof(IOperator.LeftType), nameof(IOperator.RightType),
            nameof(IOperator.Negator), nameof(IOperator.Commutator), nameof(IOperator.Restrict), nameof(IOperator.Join));
    }
}
