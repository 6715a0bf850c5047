/*
 * Pairs the name record of an object that a view references with its kind.
 */
namespace DatabaseObjects;

public class ViewReferencedObject {
    public DatabaseObjectName ReferencedObject { get; set; }
    public ReferencedObjectType ReferencedObjectType { get; set; }
}
