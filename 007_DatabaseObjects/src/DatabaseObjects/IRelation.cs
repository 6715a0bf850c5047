/*
 * Holds the shape shared by table-like objects: owner, column list, tablespace and storage
 * parameters.
 */
namespace DatabaseObjects {
    public interface IRelation: INameable {
        string Owner { get; set; }
        List<IColumn> Columns { get; set; }
        string Tablespace { get; set; }
        List<IStorageParameter> StorageParameters { get; set; }
    }
}
