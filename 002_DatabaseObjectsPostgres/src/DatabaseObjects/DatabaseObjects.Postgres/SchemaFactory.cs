/*
 * Builds a Schema from a namespace catalog row, turning a null comment into an empty string and
 * converting the ACL into privileges; SchemaName stays unset.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class SchemaFactory
    {
        public ISchema CreateSchema(PgNamespace pgNamespace)
        {
            return new Schema
            {
                Name = pgNamespace.NspName,
                Owner = pgNamespace.Owner,
                Oid = pgNamespace.Oid.Value,
                Comment = pgNamespace.Comment ?? string.Empty,
                Privileges = FactoryUtils.CreatePrivileges(pgNamespace.NspAcl)
            };
        }
    }
}
