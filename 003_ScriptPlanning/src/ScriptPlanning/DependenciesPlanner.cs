/*
 * Orders the changes of a script plan so that each change runs after the changes it relies on, and
 * lays out the result with comment headers. A fixed list of edge calculators is asked, for every
 * change, which other change indices must come first. Those pairs become edges in a topological
 * sorter and are also recorded on the change objects and in index maps. Changes that are part of
 * no edge are sorted into buckets by statement type. Changes that are part of an edge are written
 * by a depth-first walk, each preceded by a header or a "depends on" comment, and the buckets are
 * then placed before and after that block in a fixed order. Plan reads script.Changes, then clears
 * and refills it, and also appends the raw sorted order to script.DependencyOrder.
 */
using Catalogs;
using Comparison;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.ParseTree;
using Scripting.Statements.Alter.Table;

namespace ScriptPlanning;

/// <summary>
/// The catalog dependency rows and the comparison results are read only by AddViewDependencies.
/// Plan itself works from the edge calculators, which receive the optional rule and sequence lists.
/// </summary>
public class DependenciesPlanner(
    IList<PgDepend> dependencies,
    IEnumerable<Comparison.Comparison> comparisonResult,
    IList<RuleTableDependency>? ruleDependencies = null,
    IList<SequenceOwnership>? sequenceOwnerships = null) : Planner
{
    /// <summary>
    /// A null list is replaced by an empty one, so the LINQ queries over it yield nothing instead
    /// of throwing.
    /// </summary>
    private IList<PgDepend> Dependencies { get; } = dependencies ?? new List<PgDepend>();
    private IEnumerable<Comparison.Comparison> ComparisonResult { get; } = comparisonResult;
    
    /// <summary>
    /// For every change, each calculator returns the change indices that must run before it. The
    /// two calculators built from the optional constructor lists receive those lists as given,
    /// possibly null. The order of this list sets the order in which prerequisite descriptions are
    /// collected for a change, and so the order of names in its "depends on" comment.
    /// </summary>
    private List<IEdgeCalculator> EdgeCalculators { get; } =
    [
        new DropRuleOwnerBeforeReferencedTableEdgeCalculator(ruleDependencies),
        new DropSequenceOwnedBeforeTableEdgeCalculator(sequenceOwnerships),
        new TypeToTypeCreateDependenciesCalculator(),
        new PublicationTableEdgeCalculator(),
        new DropTypeDependenciesCalculator(),
        new DropTableForeignKeyReferencedTableEdgeCalculator(),
        new DropViewBeforeTableEdgeCalculator(),
        new DropIndexBeforeTableEdgeCalculator(),
        new DropTriggerBeforeRelationEdgeCalculator(),
        new DropDependentBeforeViewEdgeCalculator(),
        new DropDependentBeforeMaterializedViewEdgeCalculator(),
        new DropConstraintBeforeDropColumnEdgeCalculator(),
        new MaterializedViewDependenciesCalculator(),
        new ViewDependenciesCalculator(),
        new CreateAggregateDependenciesPlanner(),
        new DropFunctionDependenciesCalculator(),
        new FunctionDependenciesCalculator(),
        new FunctionUsedByTableEdgeCalculator(),
        new FunctionUsedByIndexEdgeCalculator(),
        new PolicyFunctionEdgeCalculator(),
        new DomainFunctionEdgeCalculator(),
        new CollationUsedByTableEdgeCalculator(),
        new DropFunctionDependentsEdgeCalculator(),
        new CreateFunctionDependentsEdgeCalculator(),
        new TriggerDependenciesCalculator(),
        new TableColumnDependenciesCalculator(),
        new IndexDependenciesCalculator(),
        new AddForeignKeyReferencedTableEdgeCalculator(),
        new AlterPrimaryKeyEdgeCalculator()
    ];

    public override void Plan(ScriptPlan script, Scripting.Statements.Create.Table.ScriptingOptions scriptingOptions)
    {
        // There is one vertex per change, keyed by its index in script.Changes. Every map below
        // uses these indices, and they stay meaningful because the list is only copied and cleared
        // after sorting.
        var graphSorter = new TopologicalSorter(script.Changes.Count);
        for (var i = 0; i < script.Changes.Count; i++)
        {
            graphSorter.AddVertex(i);
        }

        // Holds every change that is either end of some edge. These changes are kept out of the
        // type buckets later and are written by the depth-first walk instead.
        var changesWithDependencies = new HashSet<ScriptChange>();
        // Readable prerequisite descriptions for each dependent index. It can hold duplicates when
        // several calculators report the same pair; Distinct drops them when the comment text is
        // built.
        var dependsOn = new Dictionary<int, List<string>>();
        // Forward adjacency from a dependent to its prerequisites. It is a hash set, so a pair
        // reported twice is counted once.
        var dependsOnIndices = new Dictionary<int, HashSet<int>>();
        // Reverse adjacency from a prerequisite to its dependents, which the walk follows
        // downward.
        var requiredByIndices = new Dictionary<int, HashSet<int>>();
        // The index is built once over the full change list and shared by every calculator call.
        var indexIdx = new DependencyChangeIndex(script.Changes);
        for (var i = 0; i < script.Changes.Count; i++)
        {
            foreach (IEdgeCalculator edgeCalculator in EdgeCalculators)
            {
                // Each returned index k is a prerequisite of change i. The edge runs from k to i.
                var startNodes = edgeCalculator.GetStartNodes(script.Changes[i], script.Changes, indexIdx);
                startNodes.ForEach(k =>
                {
                    graphSorter.AddEdge(k, i);
                    changesWithDependencies.Add(script.Changes[k]);
                    if (!dependsOn.ContainsKey(i))
                    {
                        dependsOn[i] = new List<string>();
                    }
                    dependsOn[i].Add(GetObjectDescription(script.Changes[k]));
                    // Mirrors the same edge onto the two change objects, in both directions.
                    script.Changes[i].DependsOnChanges.Add(script.Changes[k]);
                    script.Changes[k].RequiredByChanges.Add(script.Changes[i]);
                    if (!dependsOnIndices.ContainsKey(i))
                    {
                        dependsOnIndices[i] = [];
                    }
                    dependsOnIndices[i].Add(k);
                    if (!requiredByIndices.ContainsKey(k))
                    {
                        requiredByIndices[k] = [];
                    }
                    requiredByIndices[k].Add(i);
                });

                // A change with at least one prerequisite is marked as well, so both ends of every
                // edge leave the bucket path.
                if (startNodes.Count > 0)
                {
                    changesWithDependencies.Add(script.Changes[i]);
                }
            }
        }

        // Both the bucket pass and the walk below follow this order.
        int[] sortedIndices = graphSorter.Sort();
        // Record the pure DAG topological order before any post-processing
        script.DependencyOrder.AddRange(sortedIndices);

        // Takes a snapshot so that indices from the sort still resolve after script.Changes is
        // cleared and filled with the new layout.
        var allChanges = new List<ScriptChange>(script.Changes);
        script.Changes.Clear();

        var extensions = new List<ScriptChange>();
        var dropMaterializedViews = new List<ScriptChange>();
        var materializedViews = new List<ScriptChange>();
        var functions = new List<ScriptChange>();
        var views = new List<ScriptChange>();
        var triggers = new List<ScriptChange>();
        var policies = new List<ScriptChange>();
        var privileges = new List<ScriptChange>();
        var deleteTriggers = new List<ScriptChange>();
        var deleteFunctions = new List<ScriptChange>();
        var objectsToDelete = new List<ScriptChange>();
        var schemas = new List<ScriptChange>();
        var types = new List<ScriptChange>();
        var sequences = new List<ScriptChange>();
        var tables = new List<ScriptChange>();
        var columns = new List<ScriptChange>();
        var constraints = new List<ScriptChange>();
        var indexes = new List<ScriptChange>();

        // Buckets are filled in sorted order, so each bucket keeps that relative order. The checks
        // run top to bottom and the first match wins. A change that is in no edge and matches none
        // of them goes straight into script.Changes. It therefore lands after the groups that are
        // later prepended and before the dependency block.
        foreach (int i in sortedIndices)
        {
            ScriptChange scriptChange = allChanges[i];
            StatementType statementType = scriptChange.Statement.StatementType;
            // Changes joined by an edge are left to the depth-first walk.
            if (changesWithDependencies.Contains(scriptChange))
            {
                continue;
            }

            if (statementType == StatementType.CreateSchema)
            {
                schemas.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.CreateExtension)
            {
                extensions.Add(scriptChange);
                continue;
            }

            // DropCreateEnum is grouped with the type creations because it matches here before any
            // drop check.
            if (statementType == StatementType.CreateCompositeType ||
                statementType == StatementType.CreateDomain ||
                statementType == StatementType.CreateEnum ||
                statementType == StatementType.CreateRange ||
                statementType == StatementType.DropCreateEnum)
            {
                types.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.CreateSequence)
            {
                sequences.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.CreateTable ||
                statementType == StatementType.DropCreateTable ||
                statementType == StatementType.ReorderTableColumns ||
                statementType == StatementType.CreatePartition)
            {
                tables.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.AddColumn ||
                statementType == StatementType.DropColumn ||
                statementType == StatementType.AlterColumnDatatype ||
                statementType == StatementType.AlterColumnDefault ||
                statementType == StatementType.AlterColumnNullability ||
                statementType == StatementType.AlterColumnStatistics ||
                statementType == StatementType.AlterColumnStorage ||
                statementType == StatementType.AlterColumnIdentity ||
                statementType == StatementType.AlterColumnSerialType ||
                statementType == StatementType.AlterTableRowLevelSecurityEnabled ||
                statementType == StatementType.AlterTableRowLevelSecurityForced)
            {
                columns.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.AddForeignKeyConstraint ||
                statementType == StatementType.AddUniqueConstraint ||
                statementType == StatementType.AddCheckConstraint ||
                statementType == StatementType.AddPrimaryKeyConstraint ||
                statementType == StatementType.AlterForeignKeyConstraint ||
                statementType == StatementType.AlterUniqueConstraint ||
                statementType == StatementType.AlterCheckConstraint ||
                statementType == StatementType.AlterForeignKeyDeferrabilityConstraint ||
                statementType == StatementType.AlterPrimaryKeyConstraint ||
                statementType == StatementType.RenamePrimaryKeyConstraint)
            {
                constraints.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.CreateIndex ||
                statementType == StatementType.DropCreateIndex)
            {
                indexes.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.CreateFunction ||
                statementType == StatementType.CreateOrReplaceFunction ||
                statementType == StatementType.DropCreateFunction)
            {
                functions.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.CreateView ||
                statementType == StatementType.CreateOrReplaceView ||
                statementType == StatementType.DropCreateView)
            {
                views.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.CreateMaterializedView ||
                statementType == StatementType.RefreshMaterializedView)
            {
                materializedViews.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.DropMaterializedView)
            {
                dropMaterializedViews.Add(scriptChange);
                continue;
            }

            // Triggers are matched through helper properties on the statement type rather than a
            // list of values. Create and alter go to one list, drops to another.
            if (statementType.IsTriggerCreateOrAlter)
            {
                triggers.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.CreatePolicy)
            {
                policies.Add(scriptChange);
                continue;
            }

            if (statementType == StatementType.GrantPrivileges)
            {
                privileges.Add(scriptChange);
                continue;
            }

            if (statementType.IsFunctionDrop)
            {
                deleteFunctions.Add(scriptChange);
                continue;
            }

            if (statementType.IsTriggerDrop)
            {
                deleteTriggers.Add(scriptChange);
                continue;
            }

            // These drops are gathered and written at the very end of the script.
            if (statementType == StatementType.DropTable ||
                statementType == StatementType.DropView ||
                statementType == StatementType.DropEnum ||
                statementType == StatementType.DropType ||
                statementType == StatementType.DropSequence ||
                statementType == StatementType.DropSchema ||
                statementType == StatementType.DropPolicy ||
                statementType == StatementType.DropAggregate ||
                statementType == StatementType.DropPartition ||
                statementType == StatementType.DropPublication ||
                statementType == StatementType.DropIndex ||
                statementType == StatementType.DropOperator ||
                statementType == StatementType.DropCast ||
                statementType == StatementType.DropEventTrigger ||
                statementType == StatementType.DropDomain ||
                statementType == StatementType.DropRange ||
                statementType == StatementType.DropUniqueConstraint ||
                statementType == StatementType.DropCheckConstraint ||
                statementType == StatementType.DropFkConstraint)
            {
                objectsToDelete.Add(scriptChange);
                continue;
            }

            script.Changes.Add(scriptChange);
        }

        // Maps a change index to its position in the sorted order. The walk uses it to visit
        // dependents in that order, and an index missing from it sorts last.
        var topoPos = new Dictionary<int, int>();
        for (int k = 0; k < sortedIndices.Length; k++)
        {
            topoPos[sortedIndices[k]] = k;
        }

        var dfsVisited = new HashSet<int>();
        var dfsOrdered = new List<int>();

        // Writes a node before any of its dependents, then visits each dependent in sorted order,
        // but only once every prerequisite of that dependent has been visited. A dependent skipped
        // now is reached again from its last prerequisite. For example, with roots A and B, C
        // needing A and B, D needing A, and sorted order A, B, C, D: from A, C is skipped because
        // B is unvisited and D is written; from B, C is written. The result is A, D, B, C.
        void DfsOrder(int node)
        {
            // HashSet.Add returns false for a node already present, so each node is written at
            // most once.
            if (!dfsVisited.Add(node))
            {
                return;
            }

            dfsOrdered.Add(node);

            if (requiredByIndices.TryGetValue(node, out var requiredIndices))
            {
                foreach (var required in requiredIndices
                    .OrderBy(c => topoPos.GetValueOrDefault(c, int.MaxValue)))
                {
                    // Every dependent reached here got a dependsOnIndices entry when its edge was
                    // added, so the All check decides whether it is visited now.
                    if (!dependsOnIndices.TryGetValue(required, out var deps) || deps.All(d => dfsVisited.Contains(d)))
                    {
                        DfsOrder(required);
                    }
                }
            }
        }

        // The first pass starts only from edge members with no prerequisites, taken in sorted
        // order.
        foreach (int nodeIndex in sortedIndices)
        {
            if (!changesWithDependencies.Contains(allChanges[nodeIndex])) continue;
            if (!dependsOnIndices.ContainsKey(nodeIndex)) DfsOrder(nodeIndex);
        }

        // The second pass picks up any edge member the first pass did not reach, again in sorted
        // order. An example is nodes on a cycle, whose prerequisite sets never become fully
        // visited.
        foreach (int nodeIndex in sortedIndices)
        {
            if (!changesWithDependencies.Contains(allChanges[nodeIndex])) continue;
            if (!dfsVisited.Contains(nodeIndex)) DfsOrder(nodeIndex);
        }

        // A node with no prerequisites starts a chain and gets a per-object section header. Every
        // other node gets a comment listing each prerequisite description once, such as "--
        // depends on <display name> s.t".
        foreach (int i in dfsOrdered)
        {
            ScriptChange change = allChanges[i];
            if (!dependsOnIndices.ContainsKey(i))
            {
                script.Changes.Add(CreateSectionHeader(GetSectionHeaderForItem(change)));
            }
            else if (dependsOn.ContainsKey(i))
            {
                string distinctDependsOn = string.Join(", ", dependsOn[i].Distinct());
                script.Changes.Add(CreateDependencyComment($"depends on {distinctDependsOn}"));
            }
            script.Changes.Add(change);
        }

        // Each insert at position 0 goes in front of the one before it, so these calls run in
        // reverse of the final order. The script opens with schemas, then extensions, types,
        // sequences and materialized view drops, each item under its own header.
        InsertWithPerItemHeaders(script.Changes, 0, dropMaterializedViews);
        InsertWithPerItemHeaders(script.Changes, 0, sequences);
        InsertWithPerItemHeaders(script.Changes, 0, types);
        InsertWithPerItemHeaders(script.Changes, 0, extensions);
        InsertWithPerItemHeaders(script.Changes, 0, schemas);
        // The appended groups follow the dependency block in this order.
        AppendWithPerItemHeaders(script.Changes, tables);
        // Columns are concatenated before constraints, and grouping keeps element order. Within
        // each table, its column changes therefore precede its constraint changes.
        AppendGroupedByTable(script.Changes, columns.Concat(constraints).ToList());
        AppendWithPerItemHeaders(script.Changes, indexes);
        AppendWithPerItemHeaders(script.Changes, triggers);
        AppendWithPerItemHeaders(script.Changes, policies);
        AppendWithPerItemHeaders(script.Changes, functions);
        AppendWithPerItemHeaders(script.Changes, views);
        AppendWithPerItemHeaders(script.Changes, materializedViews);
        // Privileges share one header instead of one per item.
        AppendSectionIfNotEmpty(script.Changes, privileges, "Privileges");
        AppendWithPerItemHeaders(script.Changes, deleteTriggers);
        AppendWithPerItemHeaders(script.Changes, deleteFunctions);
        // OrderBy is stable and false sorts before true. The drops keep their sorted order, except
        // that every DropSchema moves to the end.
        AppendWithPerItemHeaders(script.Changes, objectsToDelete.OrderBy(c => c.Statement.StatementType == StatementType.DropSchema).ToList());
    }

    /// <summary>
    /// Builds a statement that is only a comment, whose text is "-- " followed by the given name,
    /// tagged SectionHeader so it can sit in script.Changes beside real changes.
    /// </summary>
    private static ScriptChange CreateSectionHeader(string sectionName)
    {
        var nf = new NodeFactory();
        Node clause = nf.CreateClause(NonTerminalType.COMMENT);
        clause.AddChild(nf.CreateTerminal($"-- {sectionName}"));
        return new ScriptChange(new ScriptStatement(clause, StatementType.SectionHeader));
    }

    /// <summary>
    /// Has the same shape as a section header and differs only in the DependencyComment tag.
    /// </summary>
    private static ScriptChange CreateDependencyComment(string comment)
    {
        var nf = new NodeFactory();
        Node clause = nf.CreateClause(NonTerminalType.COMMENT);
        clause.AddChild(nf.CreateTerminal($"-- {comment}"));
        return new ScriptChange(new ScriptStatement(clause, StatementType.DependencyComment));
    }

    /// <summary>
    /// Returns the schema-qualified name of the compared object, or the bare name when the schema
    /// is null or empty. With no comparison, the display name of the statement type is returned
    /// instead.
    /// </summary>
    private static string GetObjectName(ScriptChange change)
    {
        Comparison.Comparison? comparison = change.Comparison;
        if (comparison == null)
        {
            return change.Statement.StatementType.DisplayName;
        }

        return string.IsNullOrEmpty(comparison.SchemaName)
            ? comparison.Name
            : $"{comparison.SchemaName}.{comparison.Name}";
    }

    /// <summary>
    /// Picks a label prefix from the statement type, with the first matching check winning. Types
    /// that are not listed, such as DropPolicy or DropCast, get the bare name. For example,
    /// DropCreateEnum on s.color gives "Enum s.color", while DropEnum on it gives "Type s.color".
    /// </summary>
    private static string GetSectionHeaderForItem(ScriptChange change)
    {
        StatementType statementType = change.Statement.StatementType;
        string name = GetObjectName(change);

        if (statementType == StatementType.CreateTable ||
            statementType == StatementType.DropCreateTable ||
            statementType == StatementType.ReorderTableColumns ||
            statementType == StatementType.CreatePartition)
        {
            return $"Table {name}";
        }
        if (statementType == StatementType.CreateMaterializedView ||
            statementType == StatementType.RefreshMaterializedView)
        {
            return $"Materialized View {name}";
        }
        if (statementType == StatementType.CreateView ||
            statementType == StatementType.CreateOrReplaceView ||
            statementType == StatementType.DropCreateView)
        {
            return $"View {name}";
        }
        if (statementType == StatementType.CreateFunction ||
            statementType == StatementType.CreateOrReplaceFunction ||
            statementType == StatementType.DropCreateFunction)
        {
            return $"Function {name}";
        }
        if (statementType == StatementType.CreateCompositeType)
        {
            return $"Type {name}";
        }
        if (statementType == StatementType.CreateEnum ||
            statementType == StatementType.DropCreateEnum)
        {
            return $"Enum {name}";
        }
        if (statementType == StatementType.CreateDomain)
        {
            return $"Domain {name}";
        }
        if (statementType == StatementType.CreateRange)
        {
            return $"Range {name}";
        }
        if (statementType == StatementType.CreateSequence)
        {
            return $"Sequence {name}";
        }
        if (statementType == StatementType.CreateSchema)
        {
            return $"Schema {name}";
        }
        if (statementType == StatementType.CreateExtension)
        {
            return $"Extension {name}";
        }
        if (statementType == StatementType.CreateAggregate)
        {
            return $"Aggregate {name}";
        }
        if (statementType == StatementType.DropTable ||
            statementType == StatementType.DropPartition)
        {
            return $"Table {name}";
        }
        if (statementType == StatementType.DropView)
        {
            return $"View {name}";
        }
        if (statementType.IsFunctionDrop)
        {
            return $"Function {name}";
        }
        if (statementType == StatementType.DropMaterializedView)
        {
            return $"Materialized View {name}";
        }
        if (statementType == StatementType.DropEnum ||
            statementType == StatementType.DropType)
        {
            return $"Type {name}";
        }
        if (statementType == StatementType.DropSequence)
        {
            return $"Sequence {name}";
        }
        if (statementType == StatementType.DropSchema)
        {
            return $"Schema {name}";
        }
        if (statementType == StatementType.CreateIndex ||
            statementType == StatementType.DropIndex ||
            statementType == StatementType.DropCreateIndex)
        {
            return $"Index {name}";
        }
        if (statementType == StatementType.DropAggregate)
        {
            return $"Aggregate {name}";
        }
        if (statementType == StatementType.DropPublication)
        {
            return $"Publication {name}";
        }
        // Constraint drops are labelled with the compared object's name after "Constraint on".
        if (statementType == StatementType.DropUniqueConstraint ||
            statementType == StatementType.DropCheckConstraint ||
            statementType == StatementType.DropFkConstraint)
        {
            return $"Constraint on {name}";
        }
        if (statementType.IsTriggerCreateOrAlter ||
            statementType.IsTriggerDrop)
        {
            return $"Trigger {name}";
        }
        if (statementType == StatementType.CreatePolicy)
        {
            return $"Policy {name}";
        }

        return name;
    }

    /// <summary>
    /// Returns the key used to group changes by the table they act on. Indexes use the index's
    /// table, triggers use the trigger's relation, and policies use the table of XObject only. When
    /// no branch applies or its object is absent, the comparison's own schema-qualified name is
    /// used. With no comparison the key is an empty string, so all such changes fall into one group
    /// with the header "Table ".
    /// </summary>
    private static string GetParentTableKey(ScriptChange change)
    {
        StatementType statementType = change.Statement.StatementType;
        if (statementType == StatementType.CreateIndex || statementType == StatementType.DropCreateIndex)
        {
            // The cast applies to whichever of XObject or YObject is non-null first.
            IIndex? index = (change.Comparison?.XObject ?? change.Comparison?.YObject) as IIndex;
            if (index != null)
            {
                return string.IsNullOrEmpty(index.SchemaName)
                    ? index.TableName
                    : $"{index.SchemaName}.{index.TableName}";
            }
        }

        if (statementType == StatementType.CreateTrigger
            || statementType.IsTriggerCreateOrAlter
            || statementType.IsTriggerDrop)
        {
            ITrigger? trigger = change.Comparison?.XObject as ITrigger ?? change.Comparison?.YObject as ITrigger;
            if (trigger != null)
            {
                return string.IsNullOrEmpty(trigger.SchemaName)
                    ? trigger.RelationName
                    : $"{trigger.SchemaName}.{trigger.RelationName}";
            }
        }

        if (statementType == StatementType.CreatePolicy)
        {
            IPolicy? policy = change.Comparison?.XObject as IPolicy;
            if (policy?.Table != null)
            {
                return string.IsNullOrEmpty(policy.Table.SchemaName)
                    ? policy.Table.Name
                    : $"{policy.Table.SchemaName}.{policy.Table.Name}";
            }
        }

        string schemaName = change.Comparison?.SchemaName ?? "";
        string tableName = change.Comparison?.Name ?? "";
        return string.IsNullOrEmpty(schemaName) ? tableName : $"{schemaName}.{tableName}";
    }

    /// <summary>
    /// Writes one header directly before each item; an empty list adds nothing.
    /// </summary>
    private static void AppendWithPerItemHeaders(List<ScriptChange> changes, List<ScriptChange> items)
    {
        foreach (ScriptChange change in items)
        {
            changes.Add(CreateSectionHeader(GetSectionHeaderForItem(change)));
            changes.Add(change);
        }
    }

    /// <summary>
    /// Builds all header and change pairs first and inserts them as one block. The items keep their
    /// order at the position instead of being reversed, as repeated single inserts at that position
    /// would do.
    /// </summary>
    private static void InsertWithPerItemHeaders(List<ScriptChange> changes, int position, List<ScriptChange> items)
    {
        if (items.Count == 0)
        {
            return;
        }
        var expanded = new List<ScriptChange>();
        foreach (ScriptChange change in items)
        {
            expanded.Add(CreateSectionHeader(GetSectionHeaderForItem(change)));
            expanded.Add(change);
        }
        changes.InsertRange(position, expanded);
    }

    /// <summary>
    /// GroupBy keeps groups in the order each key first appears, and keeps element order within a
    /// group. For example, columns [s.t1 add a, s.t2 add b] with constraints [s.t1 FK] give "Table
    /// s.t1" with add a and then the FK, followed by "Table s.t2" with add b.
    /// </summary>
    private static void AppendGroupedByTable(List<ScriptChange> changes, List<ScriptChange> items)
    {
        if (items.Count == 0)
        {
            return;
        }
        foreach (var tableGroup in items.GroupBy(GetParentTableKey))
        {
            changes.Add(CreateSectionHeader($"Table {tableGroup.Key}"));
            changes.AddRange(tableGroup);
        }
    }

    /// <summary>
    /// Names a prerequisite inside a dependent's "depends on" comment. The statement type's display
    /// name is joined with the schema-qualified object name; an AddColumn on s.orders, for
    /// instance, yields "&lt;display name&gt; on s.orders".
    /// </summary>
    private static string GetObjectDescription(ScriptChange change)
    {
        var comparison = change.Comparison;
        if (comparison == null)
        {
            return change.Statement.StatementType.DisplayName;
        }

        var objectName = string.IsNullOrEmpty(comparison.SchemaName)
            ? comparison.Name
            : $"{comparison.SchemaName}.{comparison.Name}";

        var statementType = change.Statement.StatementType;

        // For column/constraint operations, include what we're operating on
        if (statementType == StatementType.AddColumn ||
            statementType == StatementType.DropColumn ||
            statementType == StatementType.AlterColumnDatatype ||
            statementType == StatementType.AlterColumnDefault ||
            statementType == StatementType.AlterColumnNullability ||
            statementType == StatementType.AlterColumnStatistics ||
            statementType == StatementType.AlterColumnStorage ||
            statementType == StatementType.AlterColumnIdentity ||
            statementType == StatementType.AlterColumnSerialType ||
            statementType == StatementType.AddForeignKeyConstraint ||
            statementType == StatementType.AddUniqueConstraint ||
            statementType == StatementType.AddCheckConstraint ||
            statementType == StatementType.AddPrimaryKeyConstraint)
        {
            return $"{statementType.DisplayName} on {objectName}";
        }

        // For other operations, just use the object name
        return $"{statementType.DisplayName} {objectName}";
    }

    /// <summary>
    /// Writes a single header for the whole group followed by all of its changes, and writes
    /// nothing when the group is empty.
    /// </summary>
    private static void AppendSectionIfNotEmpty(List<ScriptChange> changes, List<ScriptChange> sectionChanges, string sectionName)
    {
        if (sectionChanges.Count > 0)
        {
            changes.Add(CreateSectionHeader(sectionName));
            changes.AddRange(sectionChanges);
        }
    }

    /// <summary>
    /// Unlike the append form, this adds the header into the caller's sectionChanges list itself
    /// before splicing it in, so that list comes back one item longer.
    /// </summary>
    private static void InsertSectionIfNotEmpty(List<ScriptChange> changes, int position, List<ScriptChange> sectionChanges, string sectionName)
    {
        if (sectionChanges.Count > 0)
        {
            sectionChanges.Insert(0, CreateSectionHeader(sectionName));
            changes.InsertRange(position, sectionChanges);
        }
    }

    /// <summary>
    /// Selects script changes whose first affected object matches the Oid of an X-side view from
    /// the comparison result. For each one, it takes the dependent object of every catalog row that
    /// references the view with type "i". It then looks at the other objects those dependents
    /// reference. When such an object has a change, an edge from that change to the view's change
    /// is added, so the referenced object's change sorts first.
    /// </summary>
    private void AddViewDependencies(
        TopologicalSorter dependencyGraph,
        ScriptPlan script,
        Dictionary<uint, int> changesByAffectedObject)
    {
        var viewOids = ComparisonResult.Where(c =>
                c.ComparisonObjectType == ComparisonObjectType.View && c.XObject != null)
            .Select(c => c.XObject!.Oid);
        foreach (var viewChange in script.Changes.Where(c => viewOids.Any(o => o == c.AffectedObjects[0].Oid)))
        {
            foreach (Oid pgRewriteOid in Dependencies.Where(d =>
                         d.RefObjId.Value == viewChange.AffectedObjects[0].Oid && d.DepType == "i").Select(d => d.ObjId))
            {
                // Rows that point back at the view itself are excluded, so a view never gets an
                // edge to itself.
                foreach (var d in Dependencies.Where(d =>
                             d.ObjId == pgRewriteOid && d.RefObjId.Value != viewChange.AffectedObjects[0].Oid))
                {
                    // Referenced objects that have no change in this script add no edge.
                    if (changesByAffectedObject.ContainsKey(d.RefObjId.Value!))
                    {
                        dependencyGraph.AddEdge(changesByAffectedObject[d.RefObjId.Value!],
                            changesByAffectedObject[viewChange.AffectedObjects[0].Oid]);
                    }
                }
            }
        }
    }
}
