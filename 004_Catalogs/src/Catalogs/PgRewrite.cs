/*
 * Holds one rewrite rule with its table Oid, event type, enabled state, instead flag, and the
 * qualification and action as text.
 */
namespace Catalogs
{
    public struct PgRewrite
    {
        public Oid Oid { get; set; }
        public string RuleName { get; set; }
        public Oid Ev_Class { get; set; }
        public string Ev_Type { get; set; }
        public string Ev_Enabled { get; set; }
        public bool Is_Instead { get; set; }
        public string Ev_Qual { get; set; }
        public string Ev_Action { get; set; }
    }
}
