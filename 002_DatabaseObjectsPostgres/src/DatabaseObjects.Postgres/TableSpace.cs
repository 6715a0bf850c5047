/*
 * Tablespace model that adds an owner, an on-disk location and privileges to the shared name
 * fields.
 */
using System.Collections.Generic;
using Catalogs;

namespace DatabaseObjects.Postgres
{
  internal class TableSpace : DatabaseObjectName, ITableSpace
  {
    public string Owner { get; set; }

    public string Location { get; set; }

    public List<ObjectAcl> Privileges { get; set; }
  }
}
