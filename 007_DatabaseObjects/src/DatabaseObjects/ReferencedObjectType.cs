/*
 * Lists the kinds of object a view can reference; View is the zero value.
 */
namespace DatabaseObjects;
public enum ReferencedObjectType {
    View, Table, Function, MView
}
