/*
 * Builds IDomain models for PostgreSQL domain types, either from values parsed out of a dump or
 * from a PgType row resolved against a PgCatalog. CreateDomain fills the plain fields and then
 * runs the setters in a fixed order. Default and nullability must be set before SetDataType,
 * because its serial check reads both. SetDataType must run before SetMaxLength and
 * SetPrecisionAndScale, which branch on the chosen DataType. DomainMaker fills the same Domain
 * class.
 */
using Catalogs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseObjects.Postgres
{
    /// <summary>
    /// Settable record behind IDomain; -1 in MaxLength, Precision or Scale means no such modifier
    /// applies.
    /// </summary>
    class Domain: IDomain
    {
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public string Owner { get; set; }
        public uint Oid { get; set; }
        public string Collation { get; set; }
        public string DataType { get; set; }
        public int MaxLength { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
        public int NumDimensions { get; set; }
        public bool AllowsNull { get; set; }
        public string Default { get; set; }
        public string Comment { get; set; }
        public List<ICheckConstraint> CheckConstraints { get; set; }
        public List<ObjectAcl> Privileges { get; set; }
        public string DataTypeSchema { get; set; }
    }
    public class DomainFactory
    {
        /// <summary>
        /// No Oid, owner or comment is known from a dump, so those stay at their defaults; a null
        /// default, collation or constraint list becomes an empty value, and privileges start
        /// empty.
        /// </summary>
        public static IDomain CreateFromDump(string name, string schemaName, string dataType, string dataTypeSchema, bool allowsNull, string defaultValue, string collation, List<ICheckConstraint> checkConstraints, int maxLength = -1, int precision = -1, int scale = -1)
        {
            return new Domain
            {
                Name = name,
                SchemaName = schemaName,
                DataType = dataType,
                DataTypeSchema = dataTypeSchema,
                AllowsNull = allowsNull,
                Default = defaultValue ?? string.Empty,
                Collation = collation ?? string.Empty,
                CheckConstraints = checkConstraints ?? new List<ICheckConstraint>(),
                Privileges = new List<ObjectAcl>(),
                MaxLength = maxLength,
                Precision = precision,
                Scale = scale,
                NumDimensions = 0
            };
        }

        public static IDomain CreateDomain(PgCatalog catalog, PgType pgType)
        {
            var domain = new Domain();
            domain.Oid = pgType.Oid.Value;
            domain.MaxLength = -1;
            domain.Precision = -1;
            domain.Scale = -1;
            domain.NumDimensions = 0;
            domain.Owner = catalog.PgRoles[pgType.TypOwner].RolName;
            domain.Name = pgType.TypName;
            domain.SchemaName = catalog.PgNamespaces[pgType.TypNamespace].NspName;
            domain.AllowsNull = !pgType.TypNotNull;
            domain.NumDimensions = pgType.TypNDims;
            domain.Comment = pgType.Comment ?? string.Empty;
            SetDefault(domain, pgType);
            SetDataType(domain, pgType, catalog);
            SetCollation(domain, pgType, catalog);
            SetMaxLength(domain, pgType);
            SetPrecisionAndScale(domain, pgType);
            SetCheckConstraints(domain, pgType, catalog);
            domain.Privileges = FactoryUtils.CreatePrivileges(pgType.TypAcl);
            return domain;
        }

        private static void SetCheckConstraints(Domain domain, PgType pgType, PgCatalog catalog)
        {
            domain.CheckConstraints = new List<ICheckConstraint>();
            // Takes every catalog constraint whose ConTypId equals this type's Oid, scanning the
            // whole constraint map for each domain.
            foreach(var pgConstraint in catalog.PgConstraints.Where(c=>c.Value.ConTypId == pgType.Oid))
            {
                domain.CheckConstraints.Add(new CheckConstraint(pgConstraint.Value));
            }
        }

        private static void SetMaxLength(IDomain domain, PgType pgType)
        {
            var stringDataTypes = new List<string>() { "character", "character varying" };
            var bitDataTypes = new List<string>() { "bit", "bit varying" };
            // A typmod of -1 means no modifier, so MaxLength stays -1. Character types drop 4, so
            // typmod 24 on character varying gives 20. Bit types keep the typmod as is, and any
            // other type keeps -1.
            if (pgType.TypTypMod != -1)
            {
                if (stringDataTypes.Contains(domain.DataType))
                {
                    domain.MaxLength = pgType.TypTypMod - 4;  //The first number is how the varchar or other string is stored inside of PG.  The 4 is padding of some sort.
                }
                else if (bitDataTypes.Contains(domain.DataType))
                {
                    domain.MaxLength = pgType.TypTypMod;
                }
            }
        }
        private static void SetPrecisionAndScale(IDomain domain, PgType pgType)
        {
            // The typmod minus 4 holds precision in its high 16 bits and scale in its low 16:
            // typmod 655366 becomes 655362, which shifted right 16 gives precision 10 and masked
            // with 0xFFFF gives scale 2.
            if (domain.DataType == "numeric" && pgType.TypTypMod != -1)
            {
                domain.Precision = pgType.TypTypMod - 4 >> 16 & ushort.MaxValue;
                domain.Scale = pgType.TypTypMod - 4 & ushort.MaxValue;
            }
        }

        private static void SetCollation(IDomain domain, PgType pgType, PgCatalog catalog)
        {
            domain.Collation = string.Empty;
            // A zero collation Oid or the collation named default leaves Collation empty;
            // otherwise it becomes schema-qualified, e.g. pg_catalog."en_US".
            if (pgType.TypCollation != Oid.Zero)
            {
                var pgCollation = catalog.PgCollations[pgType.TypCollation];
                if (pgCollation.CollName != "default")
                {
                    var collationSchema = catalog.PgNamespaces[pgCollation.CollNamespace].NspName + '.';
                    //if the collation contains upper letter it should be in double quotes
                    var collationName = pgCollation.CollName.Any(c => char.IsUpper(c)) ? "\"" + pgCollation.CollName + "\"" : pgCollation.CollName;
                    var sCollation = collationSchema + collationName;
                    domain.Collation = sCollation;
                }
            }
        }

        private static void SetDefault(IDomain domain, PgType pgType)
        {
            // Blank defaults become empty so DomainIsSerial can call StartsWith without a null
            // check.
            domain.Default = string.IsNullOrWhiteSpace(pgType.TypDefault) ? string.Empty : pgType.TypDefault;
        }

        /// <summary>
        /// Its keys are exactly the three types DomainIsSerial accepts, so the lookup in
        /// SetDataType cannot miss.
        /// </summary>
        private static Dictionary<string, string> m_SerialDatatypeMap = new Dictionary<string, string>() {{ "integer", "serial" }, { "bigint", "bigserial" }, { "smallint", "smallserial" }};
        private static void SetDataType(IDomain domain, PgType pgType, PgCatalog pgCatalog)
        {
            // DataType comes from the base type's name via DataType.GetDataTypeCommonName, and
            // DataTypeSchema is the base type's namespace, not the domain's.
            PgType baseType = pgCatalog.PgTypes[pgType.TypBaseType];
            var typeName = baseType.TypName;
            domain.DataType = DataType.GetDataTypeCommonName(typeName);
            if (DomainIsSerial(domain))
            {
                domain.DataType = m_SerialDatatypeMap[domain.DataType];
            }
            domain.DataTypeSchema = pgCatalog.PgNamespaces[baseType.TypNamespace].NspName;
        }

        private static bool DomainIsSerial(IDomain domain)
        {
            // True only for a NOT NULL domain over bigint, smallint or integer whose default
            // starts with nextval; e.g. integer NOT NULL DEFAULT nextval(...) is reported as
            // serial.
            return new[] { "bigint", "smallint", "integer" }.Contains(domain.DataType) && !domain.AllowsNull && domain.Default.StartsWith("nextval");
        }
    }
}
