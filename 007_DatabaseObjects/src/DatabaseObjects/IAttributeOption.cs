/*
 * Gives a read-only view of a named option value, listed per column in AttributeOptions.
 */
namespace DatabaseObjects {
    public interface IAttributeOption: INameable {
        public string Value { get; }
    }
}
