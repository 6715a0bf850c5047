/*
 * Describes a named privilege whose grant-option flag stays false unless set.
 */
namespace DatabaseObjects {
    public class Privilege : DatabaseObjectName {
        public bool WithGrantOption { get; set; }
    }
}
