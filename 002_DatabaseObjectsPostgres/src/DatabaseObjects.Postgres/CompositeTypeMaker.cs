/*
 * Builds a CompositeType from a V2 catalog record whose schema and owner are already names, with
 * columns drawn from a dictionary of attributes keyed by the type's relation oid. When the
 * dictionary has no entry for that oid, Columns is not assigned.
 */
using Catalogs;
using DatabaseObjects;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseObjects.Postgres
{
   public class CompositeTypeMaker
   {
      public ICompositeType CreateCompositeType(
         Catalogs.V2.PgClassCompositeType pgType,
         IDictionary<Catalogs.Oid, List<Catalogs.V2.PgClassCompositeTypeAttribute>> pgCompositeTypeAttributes)
      {
         CompositeType compositeType = new()
         {
            Name = pgType.TypName,
            SchemaName = pgType.TypNamespace,
            Owner = pgType.TypOwner,
            Oid = pgType.Oid.Value,
            Comment = pgType.Comment ?? string.Empty,
            Privileges = FactoryUtils.CreatePrivileges(pgType.TypAcl)
         };

         if (pgCompositeTypeAttributes.ContainsKey(pgType.TypRelId))
         {
            List<Catalogs.V2.PgClassCompositeTypeAttribute> pgAttributes = pgCompositeTypeAttributes[pgType.TypRelId];
            // Each composite attribute is copied field by field into a PgOrdinaryTableAttribute so
            // ColumnMaker.CreateColumn can be reused. Fields not copied, such as AttGenerated,
            // keep their defaults, so IsGenerated stays false. Columns keep the list's order;
            // nothing is filtered or sorted here.
            compositeType.Columns = pgAttributes.Select(
               a => ColumnMaker.CreateColumn(new Column(), new Catalogs.V2.PgOrdinaryTableAttribute()
               {
                  AttRelId = a.AttRelId,
                  AttName = a.AttName,
                  AttTypId = a.AttTypId,
                  DataTypeName = a.DataTypeName,
                  DataTypeSchema = a.DataTypeSchema,
                  TypStorage = a.TypStorage,
                  AttStatTarget = a.AttStatTarget,
                  AttNum = a.AttNum,
                  AttNDims = a.AttNDims,
                  AttTypMod = a.AttTypMod,
                  AttStorage = a.AttStorage,
                  AttNotNull = a.AttNotNull,
                  AttHasDef = a.AttHasDef,
                  CollationName = a.CollationName,
                  CollationSchema = a.CollationSchema,
                  AttIsDropped = a.AttIsDropped,
                  AttIdentity = a.AttIdentity,
                  ConType = a.ConType,
                  AttCollation = a.AttCollation,
                  AttAcl = a.AttAcl,
                  AttOptions = a.AttOptions,
                  ColumnDefault = a.ColumnDefault,
                  Comment = a.Comment
               })
            ).ToList<IColumn>();
         }

         return compositeType;
      }
   }
}
