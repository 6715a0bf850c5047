namespace Catalogs
{
    /// <summary>
    /// A sequence owned by (OWNED BY) a table column.
    /// </summary>
    public struct SequenceOwnership
    {
        public string SeqSchema { get; set; }
        public string SeqName { get; set; }
        public string OwnerSchema { get; set; }
        public string OwnerTable { get; set; }
    }
}
