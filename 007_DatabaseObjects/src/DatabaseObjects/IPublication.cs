/*
 * Describes a publication by an all-tables flag, an explicit table list, flags for insert, update,
 * delete and truncate, and an owner.
 */
namespace DatabaseObjects {
    public interface IPublication : INameable {
        bool AllTables { get; set; }
        bool Insert { get; set; }
        bool Update { get; set; }
        bool Delete { get; set; }
        bool Truncate { get; set; }
        string Owner { get; set; }
        List< DatabaseObjectName > IncludedTables { get; set; }
    }
}
