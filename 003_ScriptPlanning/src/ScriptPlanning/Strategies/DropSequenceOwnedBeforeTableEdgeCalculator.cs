/*
 * For a DROP TABLE change, returns the indices of DROP SEQUENCE changes for sequences that the
 * ownership list ties to that table. Entries are matched first by owner schema and table name,
 * then by sequence schema and name. The list is fixed at construction and is the only source of
 * this link.
 */
using System.Collections.Generic;
using Catalogs;
using DatabaseObjects;
using Scripting;

namespace ScriptPlanning;

public class DropSequenceOwnedBeforeTableEdgeCalculator : IEdgeCalculator
{
    private readonly IList<SequenceOwnership> m_Ownerships;

    public DropSequenceOwnedBeforeTableEdgeCalculator(IList<SequenceOwnership> ownerships)
    {
        // A null list becomes an empty one, so GetStartNodes never sees null and simply finds no
        // start nodes.
        m_Ownerships = ownerships ?? new List<SequenceOwnership>();
    }

    public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
    {
        var result = new List<int>();

        if (m_Ownerships.Count == 0) return result;
        if (scriptChange.Statement.StatementType != StatementType.DropTable) return result;

        var droppedTable = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as ITable;
        if (droppedTable == null) return result;

        foreach (var owner in m_Ownerships)
        {
            if (owner.OwnerSchema != droppedTable.SchemaName) continue;
            if (owner.OwnerTable != droppedTable.Name) continue;

            // The DROP SEQUENCE scan repeats for every matching ownership entry, so two entries
            // naming the same sequence add its index twice.
            foreach (var i in typeIndex.Of(StatementType.DropSequence))
            {
                if (allChanges[i].Statement.StatementType != StatementType.DropSequence) continue;
                var seqObj = (allChanges[i].Comparison.YObject ?? allChanges[i].Comparison.XObject) as ISequence;
                if (seqObj == null) continue;

                if (seqObj.SchemaName == owner.SeqSchema && seqObj.Name == owner.SeqName)
                    result.Add(i);
            }
        }

        return result;
    }
}
