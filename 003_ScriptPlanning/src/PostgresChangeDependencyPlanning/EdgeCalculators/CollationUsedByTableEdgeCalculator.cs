/*
 * Finds the CREATE COLLATION changes that a table or domain creation depends on through its
 * collations. A CreateTable contributes every column's non-blank Collation, and a CreateDomain
 * contributes its own; any other statement type returns an empty list at once. Collation creations
 * come from the type index and are matched by name, and their positions in allChanges are
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScriptPlanning
{
    public class CollationUsedByTableEdgeCalculator : IEdgeCalculator
    {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            var result = new List<int>();

            var type = scriptChange.Statement.StatementType;
            var collations = new List<string>();

            if (type == StatementType.CreateTable)
            {
                // Creations read XObject first and fall back to YObject; an object that is not an
                // ITable, or has no columns, leaves the list empty.
                var table = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as DatabaseObjects.ITable;
                if (table?.Columns != null)
                    collations = table.Columns.Where(c => !string.IsNullOrWhiteSpace(c.Collation)).Select(c => c.Collation).ToList();
            }
            else if (type == StatementType.CreateDomain)
            {
                var domain = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as DatabaseObjects.IDomain;
                if (domain != null && !string.IsNullOrWhiteSpace(domain.Collation))
                    collations = new List<string> { domain.Collation };
            }
            else
            {
                return result;
            }

            // With no collations named there is nothing to match, so the type index is not read at
            // all.
            if (collations.Count == 0)
                return result;

            foreach (int index in typeIndex.Of(StatementType.CreateCollation))
            {
                // The statement type is checked again here, so any index entry of another type is
                // skipped.
                if (allChanges[index].Statement.StatementType != StatementType.CreateCollation) continue;

                var coll = (allChanges[index].Comparison.XObject ?? allChanges[index].Comparison.YObject) as DatabaseObjects.ICollation;
                if (coll == null) continue;

                // A name matches either exactly or by ending in a dot plus the collation's name,
                // so "mycoll" and "public.mycoll" both match a collation named mycoll. The
                // collation's schema is not compared.
                if (collations.Any(c => c == coll.Name || c.EndsWith("." + coll.Name, StringComparison.Ordinal)))
                    result.Add(index);
            }
            return result;
        }
    }
}
