/*
 * Implements the read-only storage setting with setters; every string starts null and Oid starts
 * at 0.
 */
namespace DatabaseObjects {
    public class StorageParameter : IStorageParameter {
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public string Value { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
    }
}
