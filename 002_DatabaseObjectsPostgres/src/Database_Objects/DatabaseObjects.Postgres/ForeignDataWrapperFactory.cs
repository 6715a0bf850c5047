/*
 * Turns one foreign-data-wrapper catalog row into a ForeignDataWrapper model carrying owner,
 * handler, validator and parsed privileges on top of the shared name fields.
 */
using Catalogs;
using System.Collections.Generic;

namespace DatabaseObjects.Postgres
{
    public class ForeignDataWrapper: DatabaseObjectName, IForeignDataWrapper
    {
        public string HandlerFunction { get; set; }
        public string Owner { get; set; }
        public string ValidatorFunction { get; set; }
        public List<ObjectAcl> Privileges { get; set; }
    }
    public static class ForeignDataWrapperFactory
    {
        public static IForeignDataWrapper Create(PgForeignDataWrapper pgForeignDataWrapper)
        {
            // SchemaName is empty because foreign-data wrappers live outside any schema; a null
            // handler or validator becomes an empty string, and the ACL text is parsed by
            // FactoryUtils.CreatePrivileges.
            return new ForeignDataWrapper
            {
                Name= pgForeignDataWrapper.FdwName,
                SchemaName = string.Empty,
                Oid = pgForeignDataWrapper.Oid.Value,
                Privileges = FactoryUtils.CreatePrivileges(pgForeignDataWrapper.FdwAcl),
                Owner = pgForeignDataWrapper.FdwOwner,
                HandlerFunction = pgForeignDataWrapper.FdwHandler == null ? string.Empty : pgForeignDataWrapper.FdwHandler,
                ValidatorFunction = pgForeignDataWrapper.FdwValidator == null ? string.Empty : pgForeignDataWrapper.FdwValidator
            };
        }
    }
}
