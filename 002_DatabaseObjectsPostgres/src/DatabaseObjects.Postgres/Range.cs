/*
 * Range is a settable holder for a range type's subtype, collation, subtype operator class,
 * canonical and difference functions, name and schema; Oid defaults to 0.
 */
using Catalogs;
using System;
using DatabaseObjects;

namespace DatabaseObjects.Postgres
{
   public class Range
      : IRange
   {
      public string SubType { get; set; }
      public string Collation { get; set; }
      public string SubOpc { get; set; }
      public string Canonical { get; set; }
      public string SubDiff { get; set; }
      public string Name { get; set; }
      public string SchemaName { get; set; }
      public uint Oid { get; set; } = 0;
      public string Comment { get; set; }
   }
}
