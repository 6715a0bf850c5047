/*
 * Builds IDomain models from Catalogs.V2 domain rows in which owner, schema, base type and
 * collation already arrive as names, so no PgCatalog lookups are needed. Check constraints come
 * from a map keyed by the domain's Oid. It fills the same Domain class as DomainFactory and
 * repeats its setter sequence under the same order rule. Default and nullability come before
 * SetDataType, and SetDataType comes before the length and precision setters that branch on
 * DataType.
 */
using Catalogs;
using Catalogs.V2;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseObjects.Postgres
{
    public class DomainMaker
    {
        public static IDomain CreateDomain(PgDomainType pgDomainType, IDictionary<Oid, List<PgDomainCheckConstraint>> domainCheckConstraints)
        {
            var domain = new Domain();
            domain.Oid = pgDomainType.Oid.Value;
            domain.MaxLength = -1;
            domain.Precision = -1;
            domain.Scale = -1;
            domain.NumDimensions = 0;
            domain.Owner = pgDomainType.TypOwner;
            domain.Name = pgDomainType.TypName;
            domain.SchemaName = pgDomainType.TypNamespace;
            domain.AllowsNull = !pgDomainType.TypNotNull;
            domain.NumDimensions = pgDomainType.TypNDims;
            domain.Comment = pgDomainType.Comment ?? string.Empty;
            SetDefault(domain, pgDomainType);
            SetDataType(domain, pgDomainType);
            SetCollation(domain, pgDomainType);
            SetMaxLength(domain, pgDomainType);
            SetPrecisionAndScale(domain, pgDomainType);
            SetCheckConstraints(domain, pgDomainType, domainCheckConstraints);
            domain.Privileges = FactoryUtils.CreatePrivileges(pgDomainType.TypAcl);
            return domain;
        }

        private static void SetCheckConstraints(Domain domain, PgDomainType pgType, IDictionary<Oid, List<PgDomainCheckConstraint>> domainCheckConstraints)
        {
            domain.CheckConstraints = new List<ICheckConstraint>();
            // A domain with no entry in the map gets an empty constraint list; each row is copied
            // field by field, with CanBeInherited set to the negation of ConNoInherit and the
            // expression taken from ConSrc.
            foreach (var pgConstraint in domainCheckConstraints.ContainsKey(pgType.Oid) ? domainCheckConstraints[pgType.Oid] : new List<PgDomainCheckConstraint>())
            {
                domain.CheckConstraints.Add(new CheckConstraint
                {
                    Name = pgConstraint.ConName,
                    CanBeInherited = !pgConstraint.ConNoInherit,
                    Deferrable = pgConstraint.ConDeferrable,
                    InitiallyDeferred = pgConstraint.ConDeferred,
                    Validated = pgConstraint.ConValidated,
                    Expression = pgConstraint.ConSrc
                });
            }
        }

        private static void SetMaxLength(IDomain domain, PgDomainType pgType)
        {
            var stringDataTypes = new List<string>() { "character", "character varying" };
            var bitDataTypes = new List<string>() { "bit", "bit varying" };
            // A typmod of -1 means no modifier. Character types subtract 4, so typmod 14 on
            // character yields 10. Bit and bit varying use the typmod unchanged, and other types
            // keep -1.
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

        private static void SetPrecisionAndScale(IDomain domain, PgDomainType pgType)
        {
            // For numeric(5,0) the typmod is 327684: minus 4 is 327680, shifted right 16 gives
            // precision 5, and masked with 0xFFFF gives scale 0.
            if (domain.DataType == "numeric" && pgType.TypTypMod != -1)
            {
                domain.Precision = pgType.TypTypMod - 4 >> 16 & ushort.MaxValue;
                domain.Scale = pgType.TypTypMod - 4 & ushort.MaxValue;
            }
        }

        private static void SetCollation(IDomain domain, PgDomainType pgType)
        {
            domain.Collation = string.Empty;
            // A null, blank or default collation name leaves Collation empty; otherwise namespace
            // and name are joined with a dot, e.g. namespace public and name Mixed give
            // public."Mixed".
            if (!string.IsNullOrWhiteSpace(pgType.TypCollation) && pgType.TypCollation != "default")
            {
                var collationSchema = pgType.TypCollationNamespace + '.';
                //if the collation contains upper letter it should be in double quotes
                var collationName = pgType.TypCollation.Any(c => char.IsUpper(c)) ? "\"" + pgType.TypCollation + "\"" : pgType.TypCollation;
                var sCollation = collationSchema + collationName;
                domain.Collation = sCollation;
            }
        }

        private static void SetDefault(IDomain domain, PgDomainType pgType)
        {
            // Blank defaults become empty strings so the StartsWith call in DomainIsSerial never
            // sees null.
            domain.Default = string.IsNullOrWhiteSpace(pgType.TypDefault) ? string.Empty : pgType.TypDefault;
        }

        private static Dictionary<string, string> m_SerialDatatypeMap = new Dictionary<string, string>() { { "integer", "serial" }, { "bigint", "bigserial" }, { "smallint", "smallserial" } };
        private static void SetDataType(IDomain domain, PgDomainType pgType)
        {
            // TypBaseType is already a type name here. The result becomes serial, bigserial or
            // smallserial when DomainIsSerial holds, using m_SerialDatatypeMap, whose keys cover
            // every type that check accepts.
            string typeName = pgType.TypBaseType;
            domain.DataType = DataType.GetDataTypeCommonName(typeName);
            if (DomainIsSerial(domain))
            {
                domain.DataType = m_SerialDatatypeMap[domain.DataType];
            }
            domain.DataTypeSchema = pgType.TypBaseTypeNamespace;
        }

        private static bool DomainIsSerial(IDomain domain)
        {
            return new[] { "bigint", "smallint", "integer" }.Contains(domain.DataType) && !domain.AllowsNull && domain.Default.StartsWith("nextval");
        }
    }
}
