/*
 * Holds one language template with its trust and creation flags and its handler, inline, validator
 * and library names as text.
 */
namespace Catalogs
{
    public struct PgPlTemplate
    {
        public string TmPlName { get; set; }
        public bool TmpLTrusted { get; set; }
        public bool TmpLDbaCreate { get; set; }
        public string TmpLHandler { get; set; }
        public string TmpLInline { get; set; }
        public string TmpLValidator { get; set; }
        public string TmpLLibrary { get; set; }
        public string TmplAcl { get; set; }
    }
}
