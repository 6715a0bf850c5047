using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace Scripting
{
    public static class NameUtils
    {
        /// <summary>
        /// Keywords are stored lower-case so the lookup ignores case.
        /// </summary>
        private static readonly HashSet<string> s_LowerKeywords = new HashSet<string>(KeyWords.GetAll().Select(k => k.DisplayName.ToLowerInvariant()));

        public static bool RequiresQuotes(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("empty name is not permitted", nameof(name));
            }

            // Only the exact upper-case "PUBLIC" skips quoting; any other casing goes through the
            // checks below.
            if (name == "PUBLIC")
            {
                return false;
            }

            // If the first character is not a letter or underscore, then we need to quote it.
            if (!char.IsLetter(name[0]) && (name[0] != '_'))
            {
                return true;
            }

            // Any upper-case letter or other character forces quoting, e.g. MyTable becomes
            // "MyTable".
            if (!name.All(c => char.IsLower(c) || char.IsDigit(c) || (c == '_') || c == '@'))
            {
                return true;
            }

            // Reserved words are quoted even when already lower-case.
            if (s_LowerKeywords.Contains(name.ToLowerInvariant()))
            {
                return true;
            }

            return false;
        }

        public static string GetName(this string name)
        {
            if (!RequiresQuotes(name))
            {
                return name;
            }

            return $"\"{name}\"";
        }

        private static string GetDatatypeName(string dataTypeName)
        {
            if (string.IsNullOrEmpty(dataTypeName))
            {
                return dataTypeName;
            }

            string result = dataTypeName;
            string arrayqualifier = string.Empty;

            // Strips every trailing "[]", e.g. "int[][]" gives "int" plus "[][]". A bare "[]" is
            // left untouched.
            while ((result.Length > 2) && (result.EndsWith("[]")))
            {
                arrayqualifier += "[]";
                result = result.Substring(0, result.Length - 2);
            }

            // Built-in types are written as they are. Other types go through the quoting rules.
            if (DataType.IsBuiltInDatatype(result))
            {
                return $"{result}{arrayqualifier}";
            }

            return $"{GetName(result)}{arrayqualifier}";
        }

        public static string GetDatatypeName(INameable dataTypeName)
        {
            string name = GetDatatypeName(dataTypeName.Name);

            // A pg_catalog schema is left off. Any other non-blank schema is quoted as needed and
            // prefixed.
            if (!string.IsNullOrWhiteSpace(dataTypeName.SchemaName) && ("pg_catalog" != dataTypeName.SchemaName))
            {
                return $"{GetName(dataTypeName.SchemaName)}.{name}";
            }

            return name;
        }

        /// <summary>
        /// Returns a version of the datatype name that does NOT include things like the length qualifier or the parameter qualifier.
        /// All that should remain is the datatype name and possibly a [] notation for array types.
        /// </summary>
        public static string GetDatatypeCommonName(this string dataTypeName)
        {
            return DataType.GetDataTypeCommonName(dataTypeName);
        }

        public static string GetArgumentBaseTypeName(IFunctionArgument arg)
        {
            string baseType = arg.ArgumentType;

            if (!arg.IsArray)
            {
                return baseType;
            }

            if (string.IsNullOrEmpty(baseType))
            {
                return baseType;
            }

            // Array argument types come either as "int4[]" or as "_int4". Both yield "int4".
            if (baseType.EndsWith("[]"))
            {
                return baseType.Substring(0, baseType.Length - 2);
            }

            if (baseType[0] == '_')
            {
                return baseType.Substring(1);
            }

            return baseType;
        }

        /// <summary>
        /// Get the name given an object that is an extended DatabaseObject.
        /// This uses the SchemaName and the Name properties of the object to determine the name.
        /// </summary>
        public static string GetName(this INameable nameable)
        {
            string name = GetName(nameable.Name);
            if (!string.IsNullOrWhiteSpace(nameable.SchemaName) && ("pg_catalog" != nameable.SchemaName))
            {
                return $"{GetName(nameable.SchemaName)}.{name}";
            }

            return name;
        }

        public static string GetName(string schemaName, string name)
        {
            return GetName(new DatabaseObjectName { SchemaName = schemaName, Name = name });
        }
    }
}
