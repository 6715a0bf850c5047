/*
 * Defines plain structs for catalog rows of composite, enum and domain types, and for the check
 * constraints on domains. Owners, schemas, base types and collations are held as names. Apart from
 * each row's own Oid, only TypRelId and ConTypId are oids.
 */
namespace Catalogs.V2
{
    public struct PgClassCompositeType
    {
        public Oid Oid { get; set; }
        public string TypName { get; set; }
        public string TypNamespace { get; set; }
        public string TypOwner { get; set; }
        public Oid TypRelId { get; set; }
        public string TypAcl { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// Has no list of labels, so an enum's values are not part of this row.
    /// </summary>
    public struct PgEnumType
    {
        public Oid Oid { get; set; }
        public string TypName { get; set; }
        public string TypNamespace { get; set; }
        public string TypOwner { get; set; }
        public string Comment { get; set; }
    }

    public struct PgDomainType
    {
        public Oid Oid { get; set; }
        public string TypName { get; set; }
        public string TypNamespace { get; set; }
        public string TypOwner { get; set; }
        public string TypAcl { get; set; }
        public bool TypNotNull { get; set; }
        public int TypNDims { get; set; }
        public int TypTypMod { get; set; }
        public string TypDefault { get; set; }
        public string TypCollation { get; set; }
        public string TypCollationNamespace { get; set; }
        public string TypBaseType { get; set; }
        public string TypBaseTypeNamespace { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// Has no Oid of its own, and ConTypId ties each constraint to the PgDomainType whose Oid
    /// matches.
    /// </summary>
    public struct PgDomainCheckConstraint
    {
        public string ConName { get; set; }
        public bool ConDeferrable { get; set; }
        public bool ConDeferred { get; set; }
        public bool ConValidated { get; set; }
        public Oid ConTypId { get; set; }
        public bool ConNoInherit { get; set; }
        public string ConSrc { get; set; }
    }
}
