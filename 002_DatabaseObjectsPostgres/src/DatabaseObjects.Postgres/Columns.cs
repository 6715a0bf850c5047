/*
 * Maps PostgreSQL attribute catalog rows onto IColumn objects, covering nullability, identity,
 * storage, options, default, type, collation, length and precision. ColumnFactory reads from a
 * full PgCatalog and looks up types, namespaces, constraints, defaults and collations by oid.
 * ColumnMaker reads from a flattened V2 attribute record that already carries the type name,
 * collation name and schema, default text and constraint type. In each CreateColumn the setters
 * run in a fixed order: the default before the data type, and the data type before length and
 * precision. View columns get only a name, a comment and a default.
 */
using DatabaseObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Catalogs;

namespace DatabaseObjects.Postgres
{
   /// <summary>
   /// Settable data holder behind IColumn; the factories below fill it, and Oid stays 0 unless a
   /// caller sets it.
   /// </summary>
   public class Column
      : IColumn
   {
      public string Collation { get; set; }
      public string DataType { get; set; }
      public bool AllowsNull { get; set; }
      public string Default { get; set; }
      public int Position { get; set; }
      public string Name { get; set; }
      public string SchemaName { get; set; }
      public string Comment { get; set; }
      public uint Oid { get; set; } = 0;

      public int Statistics { get; set; }
      public StorageType Storage { get; set; }
      public List<IAttributeOption> AttributeOptions { get; set; }
      public int MaxLength { get; set; }
      public int Precision { get; set; }
      public int Scale { get; set; }
      public int NumDimensions { get; set; }
      public IdentityColType IdentityCol { get; set; }
      public bool IsGenerated { get; set; }
      public bool IsArray { get; set; }
      public bool IsScriptable { get; set; }
      public bool IsPrimaryKey { get; set; }
      public bool HasPrecision { get; set; }
      public bool HasLength { get; set; }
      public bool IsSerial { get; set; }
      public bool Collatable { get; set; }
      public string DataTypeSchema { get; set; }
      public bool StorageIsDefaultForType { get; set; }
      public List<ObjectAcl> Privileges { get; set; }
   }

   internal class ColumnFactory
   {
      /// <summary>
      /// Turns the one-letter pg_attribute storage codes into StorageType; any other code makes
      /// SetStorage throw KeyNotFoundException.
      /// </summary>
      static Dictionary<string, StorageType> m_StorageMap = new Dictionary<string, StorageType>()
      {
         { "p", StorageType.Plain },
         { "e", StorageType.External },
         { "m", StorageType.Main },
         { "x", StorageType.Extended }
      };

      /// <summary>
      /// Keys are the common names produced by DataType.GetDataTypeCommonName, so SetDataType looks
      /// up "integer", not "int4".
      /// </summary>
      static Dictionary<string, string> m_SerialDatatypeMap = new Dictionary<string, string>()
      {
         { "integer", "serial" },
         { "bigint", "bigserial" },
         { "smallint", "smallserial" }
      };

      /// <summary>
      /// Fills only the name, comment and default on the passed column and returns that same
      /// instance; type, position and nullability are left as they were.
      /// </summary>
      internal static IColumn CreateViewColumn(IColumn column, Catalogs.PgCatalog catalog, Catalogs.PgClass pgClass, Catalogs.PgAttribute pgAttribute)
      {
         column.Name = pgAttribute.AttName;
         column.Comment = pgAttribute.Comment ?? string.Empty;

         SetDefault(column, pgAttribute, catalog);

         return column;
      }

      /// <summary>
      /// Fills the passed instance in place and returns it.
      /// </summary>
      internal static IColumn CreateColumn(IColumn column, Catalogs.PgCatalog catalog, Catalogs.PgClass pgClass, Catalogs.PgAttribute pgAttribute)
      {
         column.Statistics = pgAttribute.AttStatTarget;
         column.Position = pgAttribute.AttNum;
         column.Name = pgAttribute.AttName;
         column.AllowsNull = !pgAttribute.AttNotNull;
         column.NumDimensions = pgAttribute.AttNDims;
         // System columns have negative attribute numbers, so only user columns count as
         // scriptable.
         column.IsScriptable = pgAttribute.AttNum > -1;
         column.IsArray = pgAttribute.AttNDims > 0;
         // Scans every constraint in the catalog for a primary key ("p") on this relation whose
         // key list holds this attribute number, so the work grows with the constraint count for
         // each column.
         column.IsPrimaryKey = catalog.PgConstraints.Any(c => c.Value.ConRelId == pgClass.Oid && c.Value.ConType == "p" && c.Value.ConKey.Contains(pgAttribute.AttNum));
         column.Comment = pgAttribute.Comment ?? string.Empty;
         column.Privileges = FactoryUtils.CreatePrivileges(pgAttribute.AttAcl);
         // A '\0' or ' ' code means the column is not an identity column, and IdentityCol keeps
         // its prior value. Code 'd' maps to GeneratedByDefault, and any other code maps to
         // GeneratedAlways.
         if (pgAttribute.AttIdentity != '\0' && pgAttribute.AttIdentity != ' ')
         {
            column.IdentityCol = (pgAttribute.AttIdentity == 'd' ? IdentityColType.GeneratedByDefault : IdentityColType.GeneratedAlways);
         }

         // Order matters here. SetDataType's serial check reads the Default that SetDefault writes
         // and the AllowsNull set above. SetMaxLength and SetPrecisionAndScale test the common
         // DataType name, and SetPrecisionAndScale resets the HasLength that SetMaxLength sets.
         SetStorage(column, pgAttribute, catalog);
         SetAttributeOptions(column, pgAttribute);
         SetDefault(column, pgAttribute, catalog);
         SetDataType(column, pgAttribute, catalog);
         SetCollation(column, pgAttribute, pgClass, catalog);
         SetMaxLength(column, pgAttribute);
         SetPrecisionAndScale(column, pgAttribute);

         return column;
      }

      /// <summary>
      /// A typmod of -1 means the column has no modifier. For character types the typmod includes a
      /// 4-byte header, so varchar(20) arrives as 24 and gives MaxLength 20. Bit types store the
      /// length directly, so bit(8) gives 8. HasLength becomes true for any typmod other than -1,
      /// even for types in neither list.
      /// </summary>
      private static void SetMaxLength(IColumn column, Catalogs.PgAttribute pgAttribute)
      {
         var fixedLengthDatatypes = new List<string>()
         {
            "character",
            "character varying"
         };

         var fixedLengthBitDatatypes = new List<string>()
         {
            "bit",
            "bit varying"
         };

         if (pgAttribute.AttTypMod != -1)
         {
            if (fixedLengthDatatypes.Contains(column.DataType))
            {
               column.MaxLength = pgAttribute.AttTypMod - 4;
            }
            else if (fixedLengthBitDatatypes.Contains(column.DataType))
            {
               column.MaxLength = pgAttribute.AttTypMod;
            }

            column.HasLength = true;
         }
      }

      /// <summary>
      /// A numeric typmod is ((precision &lt;&lt; 16) | scale) + 4. For numeric(10,2) it is 655366;
      /// minus 4 gives 655362, so 655362 &gt;&gt; 16 = 10 and 655362 &amp; 65535 = 2. Time types
      /// carry the precision as-is, so timestamp(3) gives 3. HasLength is cleared because
      /// SetMaxLength marked any typmod as a length.
      /// </summary>
      private static void SetPrecisionAndScale(IColumn column, Catalogs.PgAttribute pgAttribute)
      {
         if (column.DataType == "numeric" && pgAttribute.AttTypMod != -1)
         {
            column.Precision = (((pgAttribute.AttTypMod - 4) >> 16) & 65535);
            column.Scale = ((pgAttribute.AttTypMod - 4) & 65535);
            column.HasPrecision = true;
            column.HasLength = false;
         }
         else if (column.DataType.StartsWith("time") && pgAttribute.AttTypMod != -1)
         {
            column.Precision = pgAttribute.AttTypMod;
            column.HasPrecision = true;
            column.HasLength = false;
         }
      }

      /// <summary>
      /// The column starts out not collatable with an empty collation. It is set only when the
      /// attribute has a nonzero collation oid found in the catalog whose name is not "default".
      /// </summary>
      private static void SetCollation(IColumn column, Catalogs.PgAttribute pgAttribute, Catalogs.PgClass pgClass, Catalogs.PgCatalog catalog)
      {
         column.Collation = string.Empty;
         column.Collatable = false;

         // The catalog holds the collations outside pg_catalog (its "default" and built-in ones are not read)
         if (pgAttribute.AttCollation != Catalogs.Oid.Zero && catalog.PgCollations.TryGetValue(pgAttribute.AttCollation, out var pgCollation))
         {
            if (pgCollation.CollName != "default" )
            {
               // The schema prefix appears only when the collation's schema differs from the
               // table's. A collation de_DE in public used by a table in sales becomes
               // public."de_DE".
               bool collationIsInDifferentSchemaThanTable = pgCollation.CollNamespace != pgClass.RelNamespace;
               string collateSchemaName = catalog.PgNamespaces[pgCollation.CollNamespace].NspName;
               string collateSchemaNamePrefix = collationIsInDifferentSchemaThanTable ? collateSchemaName + "." : "";

               // Any uppercase letter makes the name quoted; no other character triggers quoting.
               string collationName = pgCollation.CollName.Any(c => char.IsUpper(c)) ? "\"" + pgCollation.CollName + "\"" : pgCollation.CollName;

               var collation = collateSchemaNamePrefix + collationName;

               column.Collatable = true;
               column.Collation = collation;
            }
         }
      }

      /// <summary>
      /// With atthasdef set, takes the adsrc text of the first pg_attrdef row for this relation and
      /// attribute number; First throws InvalidOperationException if no row matches. Without a
      /// default it stores an empty string rather than null, so ColumnIsSerial can call StartsWith
      /// on it.
      /// </summary>
      private static void SetDefault(IColumn column, Catalogs.PgAttribute pgAttribute, Catalogs.PgCatalog catalog)
      {
         if (pgAttribute.AttHasDef)
         {
            column.Default = catalog.PgAttrDefs.First(d => d.Value.AdRelId == pgAttribute.AttRelId && d.Value.AdNum == pgAttribute.AttNum).Value.AdSrc;
         }
         else
         {
            column.Default = string.Empty;
         }
      }

      /// <summary>
      /// Resolves the type and its schema through the catalog by the attribute's type oid, then
      /// converts the raw name to its common name. For example, int4 NOT NULL with default
      /// nextval('t_id_seq'::regclass) ends as DataType "serial", Default "" and IsSerial true.
      /// </summary>
      private static void SetDataType(IColumn column, Catalogs.PgAttribute pgAttribute, Catalogs.PgCatalog pgCatalog)
      {
         Catalogs.PgType pgType = pgCatalog.PgTypes[pgAttribute.AttTypId];
         string typeName = pgType.TypName;
         string typeSchemaName = pgCatalog.PgNamespaces[pgType.TypNamespace].NspName;

         column.DataType = DataType.GetDataTypeCommonName(typeName);
         column.DataTypeSchema = typeSchemaName;

         if (ColumnIsSerial(column))
         {
            column.DataType = m_SerialDatatypeMap[column.DataType];
            // The nextval default is cleared because the serial type name already implies it.
            column.Default = string.Empty;
            column.IsSerial = true;
         }
      }

      /// <summary>
      /// All three must hold: an integer family common name, NOT NULL, and a default starting with
      /// "nextval".
      /// </summary>
      private static bool ColumnIsSerial(IColumn column)
      {
         var serialDatatypes = new string[] { "bigint", "smallint", "integer" };

         return serialDatatypes.Contains(column.DataType)
            && !column.AllowsNull
            && column.Default.StartsWith("nextval");
      }

      /// <summary>
      /// StorageIsDefaultForType is true when the column's storage code equals its type's
      /// typstorage.
      /// </summary>
      private static void SetStorage(IColumn column, Catalogs.PgAttribute pgAttribute, Catalogs.PgCatalog catalog)
      {
         column.Storage = m_StorageMap[pgAttribute.AttStorage];
         column.StorageIsDefaultForType = pgAttribute.AttStorage == catalog.PgTypes[pgAttribute.AttTypId].TypStorage;         
      }

      /// <summary>
      /// Each entry is split on '='; Name is the first piece and Value the last, so
      /// "n_distinct=100" gives n_distinct and 100. An entry without '=' uses the same text for
      /// both. A null AttOptions leaves AttributeOptions null, not empty.
      /// </summary>
      private static void SetAttributeOptions(IColumn column, Catalogs.PgAttribute pgAttribute)
      {
         column.AttributeOptions = pgAttribute.AttOptions?.Select(o =>
         {
            string[] r = o.Split('=');
            return new AttributeOption()
            {
               Name = r.First(),
               Value = r.Last()
            };
         }
         ).ToList<IAttributeOption>();
      }
   }

   /// <summary>
   /// Same mapping as ColumnFactory, but fed by a V2 record with names already resolved, so no
   /// catalog lookups happen. Its maps match ColumnFactory's.
   /// </summary>
   internal class ColumnMaker
   {
      static Dictionary<string, StorageType> m_StorageMap = new Dictionary<string, StorageType>()
      {
         { "p", StorageType.Plain },
         { "e", StorageType.External },
         { "m", StorageType.Main },
         { "x", StorageType.Extended }
      };

      static Dictionary<string, string> m_SerialDatatypeMap = new Dictionary<string, string>()
      {
         { "integer", "serial" },
         { "bigint", "bigserial" },
         { "smallint", "smallserial" }
      };

      /// <summary>
      /// The default text comes from the record, with one enclosing pair of parentheses removed.
      /// </summary>
      internal static IColumn CreateViewColumn(IColumn column, Catalogs.V2.PgViewAttribute pgAttribute)
      {
         column.Name = pgAttribute.AttName;
         column.Comment = pgAttribute.Comment ?? string.Empty;

         SetDefault(column, pgAttribute.ColumnDefault);

         return column;
      }

      internal static IColumn CreateColumn(IColumn column, Catalogs.V2.PgOrdinaryTableAttribute pgOrdinaryAttribute)
      {
         column.Statistics = pgOrdinaryAttribute.AttStatTarget;
         column.Position = pgOrdinaryAttribute.AttNum;
         column.Name = pgOrdinaryAttribute.AttName;
         column.AllowsNull = !pgOrdinaryAttribute.AttNotNull;
         column.NumDimensions = pgOrdinaryAttribute.AttNDims;
         // Always scriptable here. The primary key flag comes straight from the record's ConType.
         column.IsScriptable = true;
         column.IsArray = pgOrdinaryAttribute.AttNDims > 0;
         column.IsPrimaryKey = "p" == pgOrdinaryAttribute.ConType;
         column.Comment = pgOrdinaryAttribute.Comment ?? string.Empty;
         column.Privileges = FactoryUtils.CreatePrivileges(pgOrdinaryAttribute.AttAcl);

         if (pgOrdinaryAttribute.AttIdentity != '\0' && pgOrdinaryAttribute.AttIdentity != ' ')
         {
            column.IdentityCol = (pgOrdinaryAttribute.AttIdentity == 'd' ? IdentityColType.GeneratedByDefault : IdentityColType.GeneratedAlways);
         }

         // Only 's' (stored generated) sets IsGenerated; any other code leaves it as it was.
         if (pgOrdinaryAttribute.AttGenerated == 's')
         {
            column.IsGenerated = true;
         }

         SetStorage(column, pgOrdinaryAttribute);
         SetAttributeOptions(column, pgOrdinaryAttribute);
         SetDefault(column, pgOrdinaryAttribute.ColumnDefault);
         SetDataType(column, pgOrdinaryAttribute);
         SetCollation(column, pgOrdinaryAttribute);
         SetMaxLength(column, pgOrdinaryAttribute);
         SetPrecisionAndScale(column, pgOrdinaryAttribute);

         return column;
      }

      /// <summary>
      /// Same typmod arithmetic as ColumnFactory.SetMaxLength.
      /// </summary>
      private static void SetMaxLength(IColumn column, Catalogs.V2.PgOrdinaryTableAttribute pgAttribute)
      {
         var fixedLengthDatatypes = new List<string>()
         {
            "character",
            "character varying",
            "varchar", // Not canonical name, but seen in earlier versions
            "_varchar", // Not canonical name, but seen in earlier versions
         };

         var fixedLengthBitDatatypes = new List<string>()
         {
            "bit",
            "bit varying"
         };

         if (pgAttribute.AttTypMod != -1)
         {
            if (fixedLengthDatatypes.Contains(column.DataType))
            {
               column.MaxLength = pgAttribute.AttTypMod - 4;
            }
            else if (fixedLengthBitDatatypes.Contains(column.DataType))
            {
               column.MaxLength = pgAttribute.AttTypMod;
            }

            column.HasLength = true;
         }
      }

      private static void SetPrecisionAndScale(IColumn column, Catalogs.V2.PgOrdinaryTableAttribute pgAttribute)
      {
         if (column.DataType == "numeric" && pgAttribute.AttTypMod != -1)
         {
            column.Precision = (((pgAttribute.AttTypMod - 4) >> 16) & 65535);
            column.Scale = ((pgAttribute.AttTypMod - 4) & 65535);
            column.HasPrecision = true;
            column.HasLength = false;
         }
         else if (column.DataType.StartsWith("time") && pgAttribute.AttTypMod != -1)
         {
            column.Precision = pgAttribute.AttTypMod;
            column.HasPrecision = true;
            column.HasLength = false;
         }
      }

      /// <summary>
      /// Unlike ColumnFactory, it always prefixes the collation schema, even when it matches the
      /// table's schema. Schema public with name en_US gives public."en_US"; the uppercase letters
      /// cause the quoting.
      /// </summary>
      private static void SetCollation(IColumn column, Catalogs.V2.PgOrdinaryTableAttribute pgAttribute)
      {
         column.Collation = string.Empty;
         column.Collatable = false;

         if (pgAttribute.AttCollation != Catalogs.Oid.Zero)
         {
            if (pgAttribute.CollationName != "default" )
            {
               string collateSchemaNamePrefix = $"{pgAttribute.CollationSchema}.";

               string collationName = pgAttribute.CollationName.Any(c => char.IsUpper(c)) ? "\"" + pgAttribute.CollationName + "\"" : pgAttribute.CollationName;

               var collation = collateSchemaNamePrefix + collationName;

               column.Collatable = true;
               column.Collation = collation;
            }
         }
      }

      /// <summary>
      /// A null default becomes an empty string before stripping, so ColumnIsSerial always sees a
      /// non-null Default.
      /// </summary>
      private static void SetDefault(IColumn column, string columnDefault)
      {
         column.Default = StripOuterParens(columnDefault ?? string.Empty);
      }

      /// <summary>
      /// Removes one outer pair only when the first '(' closes at the last character. The depth
      /// counter reaching zero before the end means the parentheses are separate groups. "(1 + 2)"
      /// gives "1 + 2", "(a) + (b)" hits zero at index 2 and is returned unchanged, and "((x))"
      /// gives "(x)". Every parenthesis character is counted, including any inside quoted literals.
      /// </summary>
      private static string StripOuterParens(string s)
      {
         if (s.Length < 2 || s[0] != '(' || s[s.Length - 1] != ')')
         {
            return s;
         }

         int parenCounter = 0;

         for (var i = 0; i < s.Length; i++)
         {
            if (s[i] == '(')
            {
               parenCounter++;
            }
            else if (s[i] == ')')
            {
               parenCounter--;
            }

            if (parenCounter == 0 && i < s.Length - 1)
            {
               return s;
            }
         }

         return s.Substring(1, s.Length - 2);
      }

      /// <summary>
      /// The type name and schema come from the record; the serial rewrite works as in
      /// ColumnFactory.SetDataType.
      /// </summary>
      private static void SetDataType(IColumn column, Catalogs.V2.PgOrdinaryTableAttribute pgAttribute)
      {
         column.DataType = DataType.GetDataTypeCommonName(pgAttribute.DataTypeName);
         column.DataTypeSchema = pgAttribute.DataTypeSchema;

         if (ColumnIsSerial(column))
         {
            column.DataType = m_SerialDatatypeMap[column.DataType];
            column.Default = string.Empty;
            column.IsSerial = true;
         }
      }

      private static bool ColumnIsSerial(IColumn column)
      {
         var serialDatatypes = new string[] { "bigint", "smallint", "integer" };

         return serialDatatypes.Contains(column.DataType)
            && !column.AllowsNull
            && column.Default.StartsWith("nextval");
      }

      /// <summary>
      /// Compares against the TypStorage the record carries instead of a catalog lookup.
      /// </summary>
      private static void SetStorage(IColumn column, Catalogs.V2.PgOrdinaryTableAttribute pgAttribute)
      {
         column.Storage = m_StorageMap[pgAttribute.AttStorage];
         column.StorageIsDefaultForType = pgAttribute.AttStorage == pgAttribute.TypStorage;         
      }

      private static void SetAttributeOptions(IColumn column, Catalogs.V2.PgOrdinaryTableAttribute pgAttribute)
      {
         column.AttributeOptions = pgAttribute.AttOptions?.Select(o =>
         {
            string[] r = o.Split('=');
            return new AttributeOption()
            {
               Name = r.First(),
               Value = r.Last()
            };
         }
         ).ToList<IAttributeOption>();
      }
   }
}
