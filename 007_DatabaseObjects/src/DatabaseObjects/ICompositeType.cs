/*
 * Models a composite type as a relation, so it carries columns, owner, tablespace and storage
 * parameters.
 */
namespace DatabaseObjects {
    public interface ICompositeType : IRelation, INameable, IPrivileageable {
        string Comment { get; set; }
    }
}
