/*
 * Carries one change of a database's tablespace: DatabaseToAlter names the database,
 * NewTablespaceName the target, plus the INameable identity fields.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    class DatabaseTablespaceDifference : IDatabaseTablespaceDifference, INameable
    {
        public string NewTablespaceName { get; set; }
        public string DatabaseToAlter { get; set; }
        public string Name { get; set; }
        public string SchemaName { get; set; }  
        public string Comment { get; set; }
        public uint Oid { get; set; }
    }
}
