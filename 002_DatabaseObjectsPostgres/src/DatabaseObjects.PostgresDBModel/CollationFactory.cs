/*
 * Builds a Collation model from one catalog collation row by copying its fields across and
 * translating the provider character into the CollationProvider enum.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public static class CollationFactory
    {
        public static ICollation Create (PgCollation pgCollation)
        {
            // Comment is not set here, so collations built by this factory start with a null
            // Comment.
            return new Collation
            {
                Name = pgCollation.CollName,
                SchemaName = pgCollation.SchemaName,
                Oid = pgCollation.Oid.Value,
                Owner = pgCollation.Owner,
                LcCollate  = pgCollation.CollCollate,
                LcCType  = pgCollation.CollCType,
                CollationProviderValue = GetCollationProvder(pgCollation),
            };
        }

        private static CollationProvider GetCollationProvder (PgCollation pgCollation)
        {     
            // Maps 'c' to LIBC and 'i' to ICU; any other character, unrecognized ones included,
            // falls through to DATABASE.
            if (pgCollation.CollProvider == 'c')   
                return CollationProvider.LIBC;
            else if (pgCollation.CollProvider == 'i') 
                    return CollationProvider.ICU;
            else    
                return CollationProvider.DATABASE;
        }
    }
}
