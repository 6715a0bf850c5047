/*
 * Describes a view as a relation with query and raw query text, a check option, a security barrier
 * flag, privileges and referenced objects.
 */
namespace DatabaseObjects;
public interface IView : IRelation
{
    string Query { get; set; }
    string RawQuery { get; set; }
    ViewCheckOption CheckOptionType { get; set; }
    bool SecurityBarrier { get; set; }
    List<ObjectAcl> Privileges { get; set; }
    IList<ViewReferencedObject> ReferencedObjects { get; set; }
}
