/*
 * Combines several partial PgCatalog snapshots into one new catalog by reflecting over PgCatalog's
 * public, readable, non-indexed properties that lack JsonIgnore. Non-null partials are visited in
 * list order. Dictionary-valued properties are merged key by key through MergeDictionary,
 * list-valued properties are appended, and other properties are ignored. Because each result
 * collection starts as the empty default created by PgCatalog, the earliest partial wins any
 * conflict over a single-record key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Catalogs
{
    public static class PgCatalogMerger
    {
        public static PgCatalog Merge(
            string currentDatabaseName,
            IReadOnlyList<PgCatalog> partials)
        {
            var merged = new PgCatalog { CurrentDatabaseName = currentDatabaseName };

            // Excluding JsonIgnore properties keeps the cached NonSystemClasses and NonSystemViews
            // from being read here. Reading them on the empty merged catalog would cache an empty
            // result permanently.
            var properties = typeof(PgCatalog)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .Where(p => p.GetMethod != null)
                .Where(p => !p.IsDefined(typeof(JsonIgnoreAttribute), inherit: true))
                .ToList();

            foreach (var partial in partials)
            {
                if (partial is null)
                    continue;

                foreach (var prop in properties)
                {
                    var partialValue = prop.GetValue(partial);
                    if (partialValue is null)
                        continue;

                    // Merging writes into the collection the merged catalog already holds. A
                    // property whose merged value is null or not a collection receives nothing
                    // from the partials.
                    var mergedValue = prop.GetValue(merged);

                    // Dictionaries: merge key/values into (possibly initialized) collection instance.
                    if (mergedValue is System.Collections.IDictionary mergedDict &&
                        partialValue is System.Collections.IDictionary partialDict)
                    {
                        MergeDictionary(mergedDict, partialDict);
                        continue;
                    }

                    // Lists: append items into (possibly initialized) list instance.
                    if (mergedValue is System.Collections.IList mergedList &&
                        partialValue is System.Collections.IList partialList &&
                        partialValue is not string)
                    {
                        foreach (var item in partialList)
                            mergedList.Add(item);
                    }
                }
            }

            return merged;
        }

        private static void MergeDictionary(
            System.Collections.IDictionary target,
            System.Collections.IDictionary source)
        {
            foreach (System.Collections.DictionaryEntry entry in source)
            {
                if (!target.Contains(entry.Key))
                {
                    target[entry.Key] = entry.Value;
                    continue;
                }

                // Conflict handling by value shape:
                // - Dictionary value: recursively merge
                // - List value: append new items
                // - Scalar/object: keep the existing value
                var existing = target[entry.Key];

                if (existing is System.Collections.IDictionary existingDict &&
                    entry.Value is System.Collections.IDictionary incomingDict)
                {
                    MergeDictionary(existingDict, incomingDict);
                    continue;
                }

                // Values under a shared key that are both lists are concatenated without removing
                // duplicates. Any other pair of values keeps the existing one.
                if (existing is System.Collections.IList existingList &&
                    entry.Value is System.Collections.IList incomingList)
                {
                    foreach (var item in incomingList)
                        existingList.Add(item);
                }
            }
        }
    }

}
