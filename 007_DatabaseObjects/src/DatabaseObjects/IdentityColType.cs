/*
 * Lists the identity column modes; None is zero, so an unset value means no identity.
 */
namespace DatabaseObjects {
    public enum IdentityColType {
        None, GeneratedByDefault, GeneratedAlways
    }
}
