/*
 * Compares functions only, taken out of the mixed routine list that the source returns. The
 * procedure builder reuses the same two static helpers and keeps the other kind. Each pair gets an
 * argument sub-comparison, a PropertiesComparer typed on float, and a text comparison of its
 * configuration parameters.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class FunctionFullComparisonBuilder : ObjectComparisonBuilder<IFunction>
{
    public FunctionFullComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "functions";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Function;

    protected override List<DatabaseObjectCreator<IFunction>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        Routines(source.GetFunctions(schemaNames), procedures: false);

    protected override IEnumerable<IComparisonPreparer<IFunction>> GetPreparers(ComparisonOptions comparisonOptions) =>
        RoutinePreparers(comparisonOptions);

    /// <summary>
    /// Shared with the procedure builder, so both kinds of routine get these three preparers in
    /// this order.
    /// </summary>
    internal static IEnumerable<IComparisonPreparer<IFunction>> RoutinePreparers(ComparisonOptions comparisonOptions)
    {
        yield return Sub<IFunction, IFunctionArgument>(ComparisonObjectType.FunctionArgument, comparisonOptions);
        yield return new PropertiesComparer<IFunction, float>();
        // ConfigurationParameters becomes one text per side, with its items joined by ', ' in
        // their order, so the same items in another order count as a difference.
        yield return new NamesComparer<IFunction>(nameof(IFunction.ConfigurationParameters));
    }

    // The source hands functions and procedures together: each builder keeps its own kind.
    internal static List<DatabaseObjectCreator<IFunction>> Routines(List<DatabaseObjectCreator<IFunction>> creators, bool procedures)
    {
        // Each creator is run here, once, to read Procedure. The kept objects are wrapped in new
        // creators that return that same instance and copy Name and SchemaName. Example: f
        // (Procedure false) and p (true) with procedures false leave only f.
        return creators
            .Select(c => (Creator: c, Function: c.CreateObject()))
            .Where(r => r.Function.Procedure == procedures)
            .Select(r => new DatabaseObjectCreator<IFunction>(() => r.Function)
            {
                Name = r.Creator.Name,
                SchemaName = r.Creator.SchemaName
            })
            .ToList();
    }
}
