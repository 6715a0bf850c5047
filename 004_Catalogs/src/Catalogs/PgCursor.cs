/*
 * Holds one open cursor's name, schema, statement text and flags, with its creation time kept as a
 * string rather than a date type.
 */
namespace Catalogs
{
    public struct PgCursor
    {
        public string Name { get; set; }
        public string Schema { get; set; }
        public string Statement { get; set; }
        public bool Is_Holdable { get; set; }
        public bool Is_Binary { get; set; }
        public bool Is_Scrollable { get; set; }
        public string Creation_Time { get; set; }
    }
}
