/*
 * Holds one event trigger; the owner and function appear both as Oids and as resolved names, and
 * the tag filter is a string array.
 */
namespace Catalogs
{
    public struct PgEventTrigger
    {
        public string EvtName { get; set; }
        public string Owner { get; set; }
        public string FunctionName { get; set; }
        public string EvtEvent { get; set; }
        public Oid EvtOwner { get; set; }
        public Oid EvtFOid { get; set; }
        public string EvtEnabled { get; set; }
        public string[] EvtTags { get; set; }
    }
}
