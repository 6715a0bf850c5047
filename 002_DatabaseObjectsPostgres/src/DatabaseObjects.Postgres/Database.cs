/*
 * Database holds one database's settings, owner, tablespace and privileges. The pg_database
 * constructor copies the catalog row and leaves SchemaName and Comment unset. The empty
 * constructor is marked for Json.NET, which then fills the properties through their setters.
 */
using System.Collections.Generic;
using DatabaseObjects;
using Catalogs;
using Newtonsoft.Json;

namespace DatabaseObjects.Postgres
{
   public class Database
      : IDatabase
   {
      [JsonConstructor]
      public Database()
      {
      }
      public Database(Catalogs.PgDatabase pgDatabase)
      {
         this.Name = pgDatabase.DatName;
         this.Encoding = pgDatabase.Encoding;
         this.LcCollate = pgDatabase.DatCollate;
         this.LcCType = pgDatabase.DatCType;
         this.ConnectionLimit = pgDatabase.DatConnLimit;
         this.IsTemplate = pgDatabase.DatIsTemplate;
         this.AllowConnections = pgDatabase.DatAllowConn;
         this.Oid = pgDatabase.Oid.Value;
         this.Privileges = FactoryUtils.CreatePrivileges(pgDatabase.DatAcl);
         this.Owner = pgDatabase.DatDba;
         this.Tablespace = pgDatabase.DatTablespace;
      }

      public uint Oid { get; set; } = 0;
      public string Name { get; set; }
      public string SchemaName { get; set; }
      public string Comment { get; set; }
      public List<ObjectAcl> Privileges { get; set; }
      public string Owner { get; set; }
      public string Encoding { get; set; }
      public string LcCollate { get; set; }
      public string LcCType { get; set; }
      public string Tablespace { get; set; }
      public int ConnectionLimit { get; set; }
      public bool IsTemplate { get; set; }
      public bool AllowConnections { get; set; }
   }
}
