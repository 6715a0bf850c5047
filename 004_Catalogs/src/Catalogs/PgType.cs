/*
 * Holds one data type row; PgFunctionArgumentType holds a smaller set of type fields, with the
 * namespace as text.
 */
using System.Reflection.Metadata;
using Newtonsoft.Json;

namespace Catalogs
{
    public struct PgType
    {
        public Oid Oid { get; set; }
        public string TypName { get; set; }
        public Oid TypNamespace { get; set; }
        public Oid TypOwner { get; set; }
        public string TypType { get; set; }
        public Oid TypRelId { get; set; }
        public Oid TypArray { get; set; }
        public string TypStorage { get; set; }
        public bool TypNotNull { get; set; }
        public Oid TypBaseType { get; set; }
        public int TypTypMod { get; set; }
        public int TypNDims { get; set; }
        public Oid TypCollation { get; set; }
        public string? TypDefault { get; set; }
        public string? Comment { get; set; }
        public string TypAcl { get; set; }
        /// <summary>
        /// TypeType converts the first character of TypType, so TypType "c" yields (TypeType)'c'. A
        /// null or empty TypType throws when this is read, and JsonIgnore keeps the property out of
        /// Newtonsoft serialization.
        /// </summary>
        [NotASystemField]
        [JsonIgnore]
        public TypeType TypeType => (TypeType)TypType[0];
    }
    public struct PgFunctionArgumentType
    {
        public Oid Oid { get; set; }
        public string TypName { get; set; }
        public string TypNamespace { get; set; }
        public Oid TypArray { get; set; }
    }
}
