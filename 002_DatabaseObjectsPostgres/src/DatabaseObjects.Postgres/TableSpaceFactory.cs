/*
 * Maps a tablespace catalog row to a TableSpace. SchemaName is set to empty because tablespaces
 * are not schema objects, and the ACL is converted by FactoryUtils.CreatePrivileges.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
  public static class TableSpaceFactory
  {
    public static ITableSpace Create(PgTablespace tablespace)
    {
      return new TableSpace
      {
        Oid = tablespace.Oid.Value,
        Name = tablespace.SpcName,
        SchemaName = string.Empty,
        Owner = tablespace.Owner,
        Location = tablespace.SpcLocation,
        Comment = tablespace.Comment,
        Privileges = FactoryUtils.CreatePrivileges(tablespace.SpcAcl)
      };
    }
  }
}
