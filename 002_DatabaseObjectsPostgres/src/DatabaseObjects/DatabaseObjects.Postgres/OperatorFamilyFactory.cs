/*
 * Copies a PgOpFamily row's oid, name, schema, owner and access method into a new OperatorFamily,
 * with no lookups or validation.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public static class OperatorFamilyFactory
    {
        public static IOperatorFamily Create(PgOpFamily operatorFamily)
        {
            return new OperatorFamily
            {
                Oid = operatorFamily.Oid.Value,
                Name = operatorFamily.OpfName,
                SchemaName = operatorFamily.OpfNamespace,
                Owner = operatorFamily.OpfOwner,
                AccessMethod = operatorFamily.OpfMethod
            };
        }
    }
}
