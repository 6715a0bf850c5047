/*
 * Compares procedures picked out of the same routine list the function builder reads, with that
 * builder's preparers. Functions and procedures differ here only in the kind kept and the
 * comparison type given.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class ProcedureFullComparisonBuilder : ObjectComparisonBuilder<IFunction>
{
    public ProcedureFullComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "procedures";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Procedure;

    /// <summary>
    /// With procedures set to true, only objects whose Procedure flag is set are kept. Every
    /// routine returned by GetFunctions is created to read that flag, including the functions that
    /// are then dropped.
    /// </summary>
    protected override List<DatabaseObjectCreator<IFunction>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        FunctionFullComparisonBuilder.Routines(source.GetFunctions(schemaNames), procedures: true);

    protected override IEnumerable<IComparisonPreparer<IFunction>> GetPreparers(ComparisonOptions comparisonOptions) =>
        FunctionFullComparisonBuilder.RoutinePreparers(comparisonOptions);
}
