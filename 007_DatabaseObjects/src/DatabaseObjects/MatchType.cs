/*
 * Lists the foreign key match types; Simple is the zero value and so the default.
 */
namespace DatabaseObjects {
    public enum MatchType {
        Simple,Partial,Full
    }
}
