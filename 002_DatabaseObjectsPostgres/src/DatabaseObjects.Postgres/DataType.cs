/*
 * Translates PostgreSQL internal type names into their SQL common names and answers questions
 * about built-in and time types. GetDataTypeCommonName checks the alias map first, then handles
 * array spellings recursively. The time helpers use both the alias list and the templates, which
 * are keyed by common names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseObjects.Postgres
{
   public class DataType
   {
      /// <summary>
      /// Direct aliases; an entry here wins over the array rules, so "_bpchar" maps straight to
      /// "character[]".
      /// </summary>
      static Dictionary<string, string> m_DatatypeMap = new Dictionary<string, string>()
      {
         { "bpchar", "character" },
         { "char", "character" },
         { "_bpchar", "character[]" },
         { "bool", "boolean" },
         { "int8", "bigint" },
         { "int2", "smallint" },
         { "int4", "integer" },
         { "int", "integer" },
         { "float4", "real" },
         { "float8", "double precision" },
         { "float", "double precision" },
         { "varbit", "bit varying" },
         { "varchar", "character varying" },
         { "decimal", "numeric" },
         { "timetz", "time with time zone" },
         { "timestamptz", "timestamp with time zone" }
      };

      /// <summary>
      /// Keyed by common name; {0} receives the precision.
      /// </summary>
      static Dictionary<string, string> m_TimeTypeTemplates = new Dictionary<string, string>()
      {
         { "time with time zone", "time({0}) with time zone" },
         { "timestamp with time zone", "timestamp({0}) with time zone" },
         { "time", "time({0})" },
         { "timestamp", "timestamp({0})" }
      };

      /// <summary>
      /// Holds both common names and their aliases, so either spelling passes IsBuiltInDatatype.
      /// </summary>
      static List<string> m_BuiltinDatatypes = new List<string>()
      {
         "bigint", "int8",
         "bigserial", "serial8",
         "bit",
         "bit varying",
         "boolean", "bool",
         "box",
         "bytea",
         "character", "char",
         "character varying", "varchar",
         "cidr",
         "circle",
         "date",
         "double precision", "float8",
         "inet",
         "integer", "int", "int4",
         "interval",
         "json",
         "jsonb",
         "line",
         "lseg",
         "macaddr",
         "money",
         "numeric", "decimal",
         "path",
         "pg_lsn",
         "point",
         "polygon",
         "real", "float4",
         "smallint", "int2",
         "smallserial", "serial2",
         "serial", "serial4",
         "text",
         "time", "time with time zone", "timetz",
         "timestamp", "timestamp with time zone", "timestamptz",
         "tsquery", "tsvector", "txid_snapshot",
         "uuid",
         "xml"
      };

      public static bool IsBuiltInDatatype(string typeName)
      {
         return m_BuiltinDatatypes.Contains(typeName);
      }

      /// <summary>
      /// Returns null for null input. "_int4" drops the underscore and gives "integer[]", "int4[]"
      /// gives "integer[]" the same way, and a lone "_" or "[]" is returned unchanged because of
      /// the length checks. Unknown names pass through as-is.
      /// </summary>
      public static string GetDataTypeCommonName(string typeName)
      {
         if (typeName == null)
         {
            return typeName;
         }

         if (m_DatatypeMap.ContainsKey(typeName))
         {
            return m_DatatypeMap[typeName];
         }
         else if (typeName.Length > 1 && typeName[0] == '_')
         {
            return GetDataTypeCommonName(typeName.Substring(1)) + "[]";
         }
         else if (typeName.Length > 2 && typeName.EndsWith("[]"))
         {
            return GetDataTypeCommonName(typeName.Substring(0, typeName.Length - 2)) + "[]";
         }
         else
         {
            return typeName;
         }
      }

      public static bool IsTimeType(string typeName)
      {
         // The raw name must appear in the built-in list, so "timestamptz" qualifies but
         // "timestamptz[]" does not.
         return m_BuiltinDatatypes.Contains(typeName) && typeName.StartsWith("time");
      }

      /// <summary>
      /// The name is normalised before the template lookup. For example ("timestamptz", 3) gives
      /// "timestamp(3) with time zone". A name that is not a time type comes back unchanged.
      /// </summary>
      public static string GetTimeTypeWithPrecision(string typeName, int precision)
      {
         if (IsTimeType(typeName))
         {
            return string.Format(m_TimeTypeTemplates[GetDataTypeCommonName(typeName)], precision);
         }
         return typeName;
      }
   }
}
