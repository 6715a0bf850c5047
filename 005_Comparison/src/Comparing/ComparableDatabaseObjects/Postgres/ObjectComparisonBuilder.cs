using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

/// <summary>
/// What the per-object builders share: read the objects of one kind from the two sources (only the schemas named,
/// or all of them), pair them, and compare each pair with the property comparers of the options, the
/// sub-comparisons of that kind and, unless the options ignore them, the privileges.
/// </summary>
public abstract class ObjectComparisonBuilder<T> : IFullComparisonBuilder where T : INameable
{
    private readonly ISchemaSource m_X;
    private readonly ISchemaSource m_Y;
    private readonly string m_XSchema;
    private readonly string m_YSchema;

    protected ObjectComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema = null, string ySchema = null)
    {
        m_X = x;
        m_Y = y;
        m_XSchema = xSchema;
        m_YSchema = ySchema;
    }

    public abstract string Description { get; }

    protected abstract ComparisonObjectType ObjectType { get; }

    protected abstract List<DatabaseObjectCreator<T>> GetObjects(ISchemaSource source, List<string> schemaNames);

    protected virtual IEnumerable<IComparisonPreparer<T>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        yield break;
    }

    protected virtual void PairObjects(List<Tuple<DatabaseObjectCreator<T>, DatabaseObjectCreator<T>>> pairs, bool includeSchemaName)
    {
    }

    public void Build(Action<string> progressReporter, Action<global::Comparison.Comparison> saveComparison, Func<bool> shouldCancel,
        Action<Exception> onException, ComparisonOptions comparisonOptions)
    {
        comparisonOptions ??= new ComparisonOptions();

        var preparers = GetPreparers(comparisonOptions).ToList();
        if (!comparisonOptions.IgnorePrivileges)
            preparers.Add(Privileges<T>(comparisonOptions));

        // Two different schemas compared with each other: their objects pair by name alone.
        var includeSchemaName = string.IsNullOrEmpty(m_XSchema) || string.IsNullOrEmpty(m_YSchema) || m_XSchema == m_YSchema;

        new global::Comparison.Comparers.Comparer<T>(ObjectType, new ComparisonPreparer<T>(comparisonOptions, preparers.ToArray()))
            .Compare(
                GetObjects(m_X, SchemaNames(m_XSchema)), GetObjects(m_Y, SchemaNames(m_YSchema)),
                progressReporter, saveComparison, includeSchemaName, shouldCancel, PairObjects, onException);
    }

    private static List<string> SchemaNames(string schema) => string.IsNullOrEmpty(schema) ? null : new List<string> { schema };

    protected static IComparisonPreparer<TParent> Sub<TParent, TChild>(ComparisonObjectType comparisonObjectType,
        ComparisonOptions comparisonOptions, params IComparisonPreparer<TChild>[] preparers)
        where TParent : INameable where TChild : INameable
    {
        return new SubComparisonPreparer<TParent, TChild>(comparisonObjectType, comparisonOptions, preparers);
    }

    protected static IComparisonPreparer<TParent> Privileges<TParent>(ComparisonOptions comparisonOptions) where TParent : INameable
    {
        return Sub<TParent, ObjectAcl>(ComparisonObjectType.AclItem, comparisonOptions,
            Sub<ObjectAcl, Privilege>(ComparisonObjectType.Privilege, comparisonOptions));
    }
}
