using DatabaseObjects.Catalogs;

namespace DatabaseObjects.Postgres
{
    public static class CollationFactory
    {
        public static ICollation Create (PgCollation pgCollation)
        {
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
            if (pgCollation.CollProvider == 'c')   
                return CollationProvider.libc;
            else if (pgCollation.CollProvider == 'i') 
                    return CollationProvider.icu;
            else    
                return CollationProvider.Default;
        }
    }
}
