/*
 * Compares two finished comparison runs of one project object by object and classifies how each
 * object changed from run A to run B. GetDelta loads both runs, then IndexByObject turns each
 * run's rows into a dictionary keyed by name, object type, schema, parent table and an occurrence
 * number. ParentTableOf reads the parent table from each row's stored JSON. The union of both key
 * sets is walked once, each key getting one category, and the result carries per-category totals
 * plus one item per key.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraraVia.Dto;
using DraraVia.Models;

namespace DraraVia.Services
{
    public class ComparisonDeltaService : IComparisonDeltaService
    {
        private readonly PgCompareContext m_Context;

        public ComparisonDeltaService(PgCompareContext context)
        {
            m_Context = context;
        }

        public ComparisonDeltaDto GetDelta(int comparisonAId, int comparisonBId, int projectId)
        {
            // Both runs must belong to projectId, be active and not in progress; if either lookup
            // fails the whole delta is null rather than partial.
            var comparisonA = m_Context.Comparisons.FirstOrDefault(c => c.Id == comparisonAId && c.ProjectId == projectId && c.Active && !c.InProgress);

            var comparisonB = m_Context.Comparisons.FirstOrDefault(c => c.Id == comparisonBId && c.ProjectId == projectId && c.Active && !c.InProgress);

            if (comparisonA == null || comparisonB == null)
                return null;

            var itemsA = IndexByObject(comparisonAId);
            var itemsB = IndexByObject(comparisonBId);

            // Taking the union means objects present in only one run still produce an item.
            var allKeys = new HashSet<DeltaKey>(itemsA.Keys);
            allKeys.UnionWith(itemsB.Keys);

            var items = new List<ComparisonDeltaItemDto>();
            var fixedCount = 0;
            var regressed = 0;
            var newObject = 0;
            var removed = 0;
            var statusChanged = 0;
            var unchanged = 0;

            foreach (var key in allKeys)
            {
                var inA = itemsA.TryGetValue(key, out var diffA);
                var inB = itemsB.TryGetValue(key, out var diffB);

                var statusInA = inA ? diffA.Status : null;
                var statusInB = inB ? diffB.Status : null;
                // Any status other than "Identical" counts as a problem; a missing side never
                // counts as one.
                var wasProblem = inA && diffA.Status != "Identical";
                var isProblem = inB && diffB.Status != "Identical";

                string category;
                // Presence is checked first, so a key absent from A is NewObject even if B is
                // "Identical". Example: A "Different", B "Identical" gives Fixed; two different
                // non-Identical statuses give StatusChanged.
                if (!inA)
                    category = "NewObject";
                else if (!inB)
                    category = "Removed";
                else if (statusInA == statusInB)
                    category = "Unchanged";
                else if (wasProblem && !isProblem)
                    category = "Fixed";
                else if (!wasProblem && isProblem)
                    category = "Regressed";
                else
                    category = "StatusChanged";

                // Each key raises exactly one counter, so the six totals add up to Items.Count.
                switch (category)
                {
                    case "Fixed": fixedCount++; break;
                    case "Regressed": regressed++; break;
                    case "NewObject": newObject++; break;
                    case "Removed": removed++; break;
                    case "StatusChanged": statusChanged++; break;
                    case "Unchanged": unchanged++; break;
                }

                items.Add(new ComparisonDeltaItemDto
                {
                    Name = key.Name,
                    ObjectType = key.ObjectType,
                    Schema = key.Schema,
                    Table = key.Table,
                    DifferenceIdInA = inA ? diffA.Id : null,
                    DifferenceIdInB = inB ? diffB.Id : null,
                    StatusInA = statusInA,
                    StatusInB = statusInB,
                    Category = category
                });
            }

            return new ComparisonDeltaDto
            {
                ComparisonAId = comparisonAId,
                ComparisonADate = comparisonA.CreatedAt.ToLocalTime().ToString("o"),
                ComparisonBId = comparisonBId,
                ComparisonBDate = comparisonB.CreatedAt.ToLocalTime().ToString("o"),
                Fixed = fixedCount,
                Regressed = regressed,
                NewObject = newObject,
                Removed = removed,
                StatusChanged = statusChanged,
                Unchanged = unchanged,
                Items = items
            };
        }

        /// <summary>
        /// Indiziert die Vergleichsobjekte eines Laufs nach
        /// (Name, ObjectType, Schema, Table, Occurrence). Bei mehrdeutigen Eintraegen
        /// wird die Elterntabelle aus dem serialisierten Vergleich ermittelt.
        /// </summary>
        private Dictionary<DeltaKey, DeltaModel> IndexByObject(int comparisonId)
        {
            var query = m_Context.ComparisonModels
                .Where(c => c.ComparisonResultId == comparisonId)
                .Select(c => new DeltaModel(c.Id, c.Name, c.DifferenceObjectType, c.XSchema, c.YSchema, c.Status));

            var rows = query.ToList();

            var result = new Dictionary<DeltaKey, DeltaModel>();
            // Rows are grouped by name, object type and schema, where the schema falls back from X
            // to Y to an empty string.
            foreach (var group in rows.GroupBy(m => (m.Name, m.DifferenceObjectType, m.XSchema ?? m.YSchema ?? "")))
            {
                // A unique object needs no disambiguation, so its occurrence is always 0; one
                // extra query fetches its JSON only to fill the table part of the key.
                if (group.Count() == 1)
                {
                    var model = group.First();
                    var singleTable = ParentTableOf(m_Context.ComparisonModels
                        .Where(c => c.Id == model.Id)
                        .Select(c => c.SerializedComparison)
                        .FirstOrDefault());
                    result[new DeltaKey(group.Key.Item1, group.Key.Item2, group.Key.Item3, singleTable, 0)] = model;
                    continue;
                }

                var ids = group.Select(m => m.Id).ToList();

                // For ambiguous groups all JSON is loaded in one query instead of once per row.
                var serialized = m_Context.ComparisonModels
                    .Where(c => ids.Contains(c.Id))
                    .Select(c => new { c.Id, c.SerializedComparison })
                    .ToList();

                var tables = serialized.ToDictionary(
                    c => c.Id,
                    c => ParentTableOf(c.SerializedComparison));

                // Rows are split by parent table (possibly null); within a table, occurrence
                // counts up in Id order, so two same-named objects on one table get 0 and 1 and
                // are paired across runs by that order.
                foreach (var tableGroup in group.GroupBy(m => tables[m.Id]))
                {
                    var occurrence = 0;
                    foreach (var model in tableGroup.OrderBy(m => m.Id))
                        result[new DeltaKey(group.Key.Item1, group.Key.Item2, group.Key.Item3, tableGroup.Key, occurrence++)] = model;
                }
            }

            return result;
        }

        /// <summary>
        /// Tries XObject before YObject and prefers RelationName over TableName; empty input,
        /// invalid JSON or no usable name yield null, which then becomes part of the key.
        /// </summary>
        private static string ParentTableOf(string serializedComparison)
        {
            if (string.IsNullOrEmpty(serializedComparison))
                return null;

            try
            {
                var json = JObject.Parse(serializedComparison);

                foreach (var side in new[] { "XObject", "YObject" })
                {
                    if (json[side] is not JObject obj)
                        continue;

                    var table = (string)obj["RelationName"] ?? (string)obj["TableName"];

                    if (!string.IsNullOrEmpty(table))
                        return table;
                }
            }
            catch (JsonException)
            {
                // Kein gueltiges JSON; kein Tabellenanker.
            }

            return null;
        }

        /// <summary>
        /// Value equality over all five fields lets this struct serve as the dictionary and HashSet
        /// key shared by both runs.
        /// </summary>
        internal readonly record struct DeltaKey(string Name, string ObjectType, string Schema, string Table, int Occurrence);

        /// <summary>
        /// Lightweight projection of a comparison row; the serialized JSON is left out and fetched
        /// separately only where a table is needed.
        /// </summary>
        private sealed record DeltaModel(int Id, string Name, string DifferenceObjectType, string XSchema, string YSchema, string Status);
    }
}
