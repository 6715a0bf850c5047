/*
 * Lists the replica identity modes; Default is the zero value.
 */
namespace DatabaseObjects;
public enum ReplicaIdentityType {
    Default,
    Full,
    Nothing,
    UsingIndex,
}
