/*
 * Defines plain structs, each carrying one catalog row, for triggers, functions, sequences, row
 * security policies and their roles, extended statistics, and text search dictionaries and
 * configurations. Related objects are mostly held as a name, with its schema in a separate field,
 * while a few links such as PolRelId and StxRelId are oids. As structs they copy by value, but a
 * copy shares its array fields with the original.
 */
namespace Catalogs.V2
{
    public struct PgTrigger
    {
        public Oid Oid { get; set; }
        public string TgName { get; set; }
        /// <summary>
        /// Kept as the catalog's raw value, and nothing in this struct decodes the events or timing
        /// it encodes.
        /// </summary>
        public short TgType { get; set; }
        public string TgEnabled { get; set; }
        public string TgQual { get; set; }
        public string TgOldTable { get; set; }
        public string TgNewTable { get; set; }
        public string FunctionName { get; set; }
        public string FunctionNspName { get; set; }
        public string RelationName { get; set; }
        public string RelationNspName { get; set; }
    }

    public struct PgProc
    {
        public Oid Oid { get; set; }
        public string ProName { get; set; }
        public string ProNamespace { get; set; }
        public string ProOwner { get; set; }
        public string ProLang { get; set; }
        public float ProCost { get; set; }
        public float ProRows { get; set; }
        public bool ProSecDef { get; set; }
        public bool ProLeakProof { get; set; }
        public bool ProIsStrict { get; set; }
        public bool ProIsWindow { get; set; }
        public bool ProRetSet { get; set; }
        public string ProVolatile { get; set; }
        public short ProNArgDefaults { get; set; }
        public string ProRetType { get; set; }
        public string ProRetTypeSchema { get; set; }
        public string ProArgTypes { get; set; }
        /// <summary>
        /// In a default-initialised PgProc these arrays are null, so code must check for null
        /// before indexing them.
        /// </summary>
        public Oid[] ProAllArgTypes { get; set; }
        public char[] ProArgModes { get; set; }
        public string[] ProArgNames { get; set; }
        public string ProArgDefaults { get; set; }
        public string ProFunctionArguments { get; set; }
        public string ProFunctionIdentityArguments { get; set; }
        public string ProSrc { get; set; }
        public string ProBin { get; set; }
        public string[] ProConfig { get; set; }
        public string ProAcl { get; set; }
        /// <summary>
        /// The kind is a char while ProVolatile and ProParallel are strings, so each needs a
        /// literal of the matching type when compared.
        /// </summary>
        public char ProKind { get; set; }
        public string ProParallel { get; set; }
        public string Comment { get; set; }
    }

    public struct PgSequence
    {
        public Oid SeqRelId { get; set; }
        public Oid SeqTypId { get; set; }
        public string SeqType { get; set; }
        /// <summary>
        /// Start, step, bounds, cache and last value are all long whatever SeqType names, so values
        /// of any sequence type fit.
        /// </summary>
        public long SeqStart { get; set; }
        public long SeqIncrement { get; set; }
        public long SeqMax { get; set; }
        public long SeqMin { get; set; }
        public long SeqCache { get; set; }
        public bool SeqCycle { get; set; }
        public long SeqLastValue { get; set; }
        public string RelName { get; set; }
        public string RelAcl { get; set; }
        public string RelOwner { get; set; }
        public string RelNamespace { get; set; }
    }

    public struct PgPolicy
    {
        public Oid Oid { get; set; }
        public string PolName { get; set; }
        public Oid PolRelId { get; set; }
        /// <summary>
        /// The command is a single char, unlike the string codes kept in PgProc.
        /// </summary>
        public char PolCmd { get; set; }
        public bool PolPermissive { get; set; }
        public string PolQual { get; set; }
        public string PolWithCheck { get; set; }
        public string policyNamespace { get; set; }
        public string policyTable { get; set; }
    }

    public struct PgPolicyRole
    {
        public Oid Oid { get; set; }
        public string RoleName { get; set; }
    }

    public struct PgStatisticExt
    {
        public Oid StxRelId { get; set; }
        public string StxName { get; set; }
        public string StxNamespace { get; set; }
        public string StxOwner { get; set; }
        /// <summary>
        /// StxKeys has the same short type as AttNum on attribute rows, so each key compares
        /// directly with a column number of the relation that StxRelId names.
        /// </summary>
        public short[] StxKeys { get; set; }
        public char[] StxKind { get; set; }
        public string RelName { get; set; }
        public string RelNamespace { get; set; }
    }

    public struct PgTsDict
    {
        public Oid Oid { get; set; }
        public string DictName { get; set; }
        public string DictNamespace { get; set; }
        public string DictOwner { get; set; }
        public string DictTemplate { get; set; }
        public string DictTemplateNamespace { get; set; }
        public string DictInitOption { get; set; }
    }

    public struct PgTsConfig
    {
        public Oid Oid { get; set; }
        public string CfgName { get; set; }
        public string CfgNamespace { get; set; }
        public string CfgOwner { get; set; }
        public string PrsName { get; set; }
        public string PrsNamespace { get; set; }
    }
}
