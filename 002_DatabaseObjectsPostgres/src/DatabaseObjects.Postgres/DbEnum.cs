/*
 * DbEnum is a settable holder for an enum type's labels, owner, name, schema and comment; Oid
 * defaults to 0.
 */
using Catalogs;
using System.Collections.Generic;
using DatabaseObjects;

namespace DatabaseObjects.Postgres
{
   public class DbEnum
      : IEnum
   {
      public List<IEnumLabel> Labels { get; set; }
      public string Owner { get; set; }
      public string Name { get; set; }
      public string SchemaName { get; set; }
      public uint Oid { get; set; } = 0;
      public string Comment { get; set; }
   }
}
