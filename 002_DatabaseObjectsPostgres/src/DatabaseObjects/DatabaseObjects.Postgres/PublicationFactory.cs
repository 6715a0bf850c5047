/*
 * Builds a Publication from its catalog row and a list of publication-to-relation rows, filtering
 * that list down to this publication's rows.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public static class PublicationFactory
    {
        public static IPublication Create(PgPublication pgPublication, IList<PgPublicationRel> publicationRels)
        {
            // SchemaName is empty because publications are database-level objects; when
            // PubAllTables is true, IncludedTables is an empty list and publicationRels is never
            // read.
            return new Publication
            {
                Oid = pgPublication.Oid.Value,
                Name = pgPublication.PubName,
                SchemaName = string.Empty,
                AllTables = pgPublication.PubAllTables,
                Insert = pgPublication.PubInsert,
                Update = pgPublication.PubUpdate,
                Delete = pgPublication.PubDelete,
                Truncate = pgPublication.PubTruncate,
                Owner = pgPublication.PubOwner,
                IncludedTables = pgPublication.PubAllTables ? new List<DatabaseObjectName>() : GetIncludedTables(pgPublication, publicationRels)
            };
        }

        /// <summary>
        /// Keeps rows whose PrPubId equals the publication's oid; for example, given rows for
        /// publications 10 and 11, building 10 keeps only its own tables.
        /// </summary>
        private static List<DatabaseObjectName> GetIncludedTables(PgPublication pgPublication, IList<PgPublicationRel> publicationRels)
        {
            return publicationRels
                .Where(p => p.PrPubId == pgPublication.Oid)
                .Select(p => new DatabaseObjectName { SchemaName = p.RelNamespace, Name = p.RelName })
                .ToList();
        }
    }
}
