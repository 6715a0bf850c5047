/*
 * Holds one function or procedure row: identity Oids, cost and row estimates, behavior flags,
 * argument details, source, configuration, access list and a Comment.
 */
namespace Catalogs
{
    public struct PgProc
    {
        public Oid Oid { get; set; }
        public string ProName { get; set; }
        public Oid ProNamespace { get; set; }
        public Oid ProOwner { get; set; }
        public Oid ProLang { get; set; }
        public float ProCost { get; set; }
        public float ProRows { get; set; }
        public Oid ProVariadic { get; set; }
        public bool ProSecDef { get; set; }
        public bool ProLeakProof { get; set; }
        public bool ProIsStrict { get; set; }
        public bool ProIsWindow { get; set; }
        public bool ProRetSet { get; set; }
        public string ProVolatile { get; set; }
        public short ProNArgs { get; set; }
        public short ProNArgDefaults { get; set; }
        public Oid ProRetType { get; set; }
        /// <summary>
        /// Argument types come in two forms: ProArgTypes is one string, while ProAllArgTypes,
        /// ProArgModes and ProArgNames are separate arrays, and nothing here checks that their
        /// lengths agree.
        /// </summary>
        public string ProArgTypes { get; set; }
        public Oid[] ProAllArgTypes { get; set; }
        public char[] ProArgModes { get; set; }
        public string[] ProArgNames { get; set; }
        public string ProArgDefaults { get; set; }
        public string ProSrc { get; set; }
        public string ProBin { get; set; }
        public string[] ProConfig { get; set; }
        public string ProAcl { get; set; }
        /// <summary>
        /// ProKind is held as a char, whereas ProVolatile and ProParallel are strings.
        /// </summary>
        public char ProKind { get; set; }
        public string ProParallel { get; set; }
        public string Comment { get; set; }

    }
}
