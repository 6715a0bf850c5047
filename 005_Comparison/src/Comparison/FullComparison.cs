/*
 * Holds every top-level comparison of a run, one list per object kind, and enumerates them as a
 * single sequence. The constructor creates the lists empty and they have no setters, so callers
 * fill them but cannot replace them. Enumeration walks tables, databases, schemas, views,
 * triggers, functions, roles, indexes, composite types, domains, extensions and materialized
 * views, in that order.
 */
using Comparing.ComparableDatabaseObjects.Interfaces;
using DatabaseObjects;
using ITable = DatabaseObjects.ITable;
using IDatabase = DatabaseObjects.IDatabase;

namespace Comparison;

public class FullComparison: IEnumerable<Comparison>
{
    /// <summary>
    /// All twelve lists are created here, so none is null after construction.
    /// </summary>
    public FullComparison()
    {
        TableComparisons = new List<Comparison<ITable>>();
        DatabaseComparisons = new List<Comparison<IDatabase>>();
        SchemaComparisons = new List<Comparison<ISchema>>();
        ViewComparisons = new List<Comparison<IView>>();
        TriggerComparisons = new List<Comparison<ITrigger>>();
        FunctionComparisons = new List<Comparison<IFunction>>();
        RoleComparisons = new List<Comparison<IRole>>();
        IndexComparisons = new List<Comparison<IIndex>>();
        CompositeTypeComparisons = new List<Comparison<ICompositeType>>();
        DomainComparisons = new List<Comparison<IDomain>>();
        ExtensionComparisons = new List<Comparison<IExtension>>();
        MaterializedViewComparisons = new List<Comparison<IMaterializedView>>();
    }

    public List<Comparison<ITable>> TableComparisons { get; }
    public List<Comparison<IDatabase>> DatabaseComparisons { get; }
    public List<Comparison<ISchema>> SchemaComparisons { get; }
    public List<Comparison<IView>> ViewComparisons { get; }
    public List<Comparison<ITrigger>> TriggerComparisons { get; }
    public List<Comparison<IFunction>> FunctionComparisons { get; }
    public List<Comparison<IRole>> RoleComparisons { get; }
    public List<Comparison<IIndex>> IndexComparisons { get; }
    public List<Comparison<ICompositeType>> CompositeTypeComparisons { get; }
    public List<Comparison<IDomain>> DomainComparisons { get; }
    public List<Comparison<IExtension>> ExtensionComparisons { get; }
    public List<Comparison<IMaterializedView>> MaterializedViewComparisons { get; }
    /// <summary>
    /// Free text with no default; nothing in this class sets it.
    /// </summary>
    public string Status { get; set; }

    /// <summary>
    /// Yields only the list items, not their sub-comparisons; each item is itself enumerable for
    /// its direct children. Reordering these loops changes the order consumers see.
    /// </summary>
    public IEnumerator<Comparison> GetEnumerator()
    {
        foreach (var tableComparison in TableComparisons)
            yield return tableComparison;
        foreach (var databaseComparison in DatabaseComparisons)
            yield return databaseComparison;
        foreach (var schemaComparison in SchemaComparisons)
            yield return schemaComparison;
        foreach (var viewComparison in ViewComparisons)
            yield return viewComparison;
        foreach (var triggerComparison in TriggerComparisons)
            yield return triggerComparison;
        foreach (var functionComparison in FunctionComparisons)
            yield return functionComparison;
        foreach (var roleComparison in RoleComparisons)
            yield return roleComparison;
        foreach (var indexComparison in IndexComparisons)
            yield return indexComparison;
        foreach (var compositeTypeComparison in CompositeTypeComparisons)
            yield return compositeTypeComparison;
        foreach (var domainComparison in DomainComparisons)
            yield return domainComparison;
        foreach (var extensionComparison in ExtensionComparisons)
            yield return extensionComparison;
        foreach (var materializedViewComparison in MaterializedViewComparisons)
            yield return materializedViewComparison;
    }

    /// <summary>
    /// The non-generic form forwards to the generic one, so both yield the same order.
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
