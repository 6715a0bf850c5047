/*
 * Wraps one oid-keyed rewrite entry and the catalog it came from; the constructor stores both. The
 * class also carries settable name, schema, comment and oid fields that the constructor does not
 * assign.
 */
using Catalogs;
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    class Rule : IRule
    {
        public Rule(KeyValuePair<Oid, PgRewrite> rule, PgCatalog m_SystemData)
        {
            this.rule = rule;
            this.m_SystemData = m_SystemData;
        }

        private PgCatalog m_SystemData;
        private KeyValuePair<Oid, PgRewrite> rule;

        public string Name { get; set; }
        public string SchemaName { get; set; }
        public string Comment { get; set; }
        public uint Oid { get; set; }
    }
}
