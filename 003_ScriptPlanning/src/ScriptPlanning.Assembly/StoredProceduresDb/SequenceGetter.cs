/*
 * Wraps every sequence in the catalog in a deferred creator named by its relation name and
 * namespace; the factory gets only the sequence row. When schema names are given, creators are
 * kept by exact match on SchemaName.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

using System.Collections.Generic;

namespace ScriptPlanning
{
    public static class SequencesGetter
    {
        /// <summary>
        /// A null or whitespace name maps to an empty list, which the main overload treats as all
        /// schemas.
        /// </summary>
        public static List<DatabaseObjectCreator<ISequence>> GetSequences(PgCatalog catalog, string? schemaName = null)
            => GetSequences(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<ISequence>> GetSequences(PgCatalog catalog, List<string>? schemaNames = null)
        {
            schemaNames ??= [];

            var sequences = new List<DatabaseObjectCreator<ISequence>>();
            foreach (var pgSequence in catalog.PgSequences)
            {
                sequences.Add(new DatabaseObjectCreator<ISequence>(() =>
                {
                    return SequenceFactory.Create(pgSequence.Value);
                })
                {
                    Name = pgSequence.Value.RelName,
                    SchemaName = pgSequence.Value.RelNamespace,
                });
            }

            return schemaNames?.Count > 0 ? sequences.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : sequences;
        }
    }
}
