namespace Catalogs
{
    /// <summary>
    /// A rule on a table (the owner) whose action references another relation.
    /// </summary>
    public struct RuleTableDependency
    {
        public string OwnerSchema { get; set; }
        public string OwnerName { get; set; }
        public string RefSchema { get; set; }
        public string RefName { get; set; }
    }
}
