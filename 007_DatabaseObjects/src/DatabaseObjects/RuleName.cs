/*
 * Holds a plain rule name record; unlike DatabaseObjectName, its strings start null.
 */
namespace DatabaseObjects {
    public class RuleName : IRuleName {
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
    }
}
