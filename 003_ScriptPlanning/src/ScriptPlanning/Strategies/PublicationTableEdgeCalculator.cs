/*
 * For a CREATE PUBLICATION change, returns the indices of CREATE TABLE changes whose schema and
 * name appear in the publication's IncludedTables list.
 */
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;
using Scripting;

namespace ScriptPlanning;

/// <summary>
/// Ensures CreatePublication runs after CreateTable (for publications FOR TABLE).
/// </summary>
public class PublicationTableEdgeCalculator : IEdgeCalculator
{
    public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
    {
        var startNodes = new List<int>();
        if (scriptChange.Statement.StatementType != StatementType.CreatePublication)
            return startNodes;

        var publication = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as IPublication;
        // A publication whose cast fails, or that lists no tables, gets no start nodes.
        if (publication?.IncludedTables == null || publication.IncludedTables.Count == 0)
            return startNodes;

        foreach (var i in typeIndex.Of(StatementType.CreateTable))
        {
            if (allChanges[i].Statement.StatementType != StatementType.CreateTable)
                continue;
            var table = (allChanges[i].Comparison.XObject ?? allChanges[i].Comparison.YObject) as ITable;
            if (table == null) continue;
            // Each created table is tested against the whole included list, so each table index is
            // added at most once.
            if (publication.IncludedTables.Any(t => t.SchemaName == table.SchemaName && t.Name == table.Name))
                startNodes.Add(i);
        }
        return startNodes;
    }
}
