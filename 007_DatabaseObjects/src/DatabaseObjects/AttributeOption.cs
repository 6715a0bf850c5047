namespace DatabaseObjects {
    /// <summary>
    /// Holds a settable option name and value with the shared naming fields; every string starts
    /// null, and Value gets a setter that its interface leaves out.
    /// </summary>
    public class AttributeOption : IAttributeOption {
        public string Value { get; set; }
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
    }
}
