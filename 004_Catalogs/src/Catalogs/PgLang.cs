/*
 * Holds one procedural language with its owner, the Oids of its call handler, inline handler and
 * validator, its trust flags and an access list.
 */
namespace Catalogs
{
    public struct PgLang
    {
        public Oid Oid { get; set; }
        public string LanName { get; set; }
        public Oid LanOwner { get; set; }
        public bool LanISpl { get; set; }
        public bool LanPlTrusted { get; set; }
        public Oid LanPlCallFOid { get; set; }
        public Oid LanInline { get; set; }
        public Oid LanValidator { get; set; }
        public string LanAcl { get; set; }

    }
}
