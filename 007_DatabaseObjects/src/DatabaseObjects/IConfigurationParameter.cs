/*
 * Holds a single named setting and its string value.
 */
namespace DatabaseObjects {
    public interface IConfigurationParameter : INameable {
        string Value { get; set; }
    }
}
