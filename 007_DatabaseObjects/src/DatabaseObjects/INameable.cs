/*
 * Holds the identity fields shared by the models that extend it: name, schema, unsigned oid and
 * comment.
 */
namespace DatabaseObjects {
    public interface INameable {
        string Name { get; set; }
        string SchemaName { get; set; }
        uint Oid { get; set; }
        string Comment { get; set; }
    }
}
