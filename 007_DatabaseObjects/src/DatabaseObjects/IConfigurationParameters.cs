/*
 * Holds a named group made of a list of setting entries.
 */
namespace DatabaseObjects {
    public interface IConfigurationParameters : INameable {
        List<IConfigurationParameter> Parameters { get; set; }
    }
}
