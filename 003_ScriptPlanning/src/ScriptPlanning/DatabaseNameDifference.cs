/*
 * Carries one database rename for scripting: NewNameValue holds the target name, and the INameable
 * members identify the object.
 */
using DatabaseObjects;
using Scripting.ScriptableDifferences.Interfaces;

namespace ScriptPlanning
{
    class DatabaseNameDifference : IDatabaseNameDifference, INameable
    {
        public string NewNameValue { get; set; }
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public string Comment { get; set; }
        public uint Oid { get; set; }
    }
}
