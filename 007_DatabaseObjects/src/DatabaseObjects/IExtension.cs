/*
 * Describes an installed extension by its name fields and a version string.
 */
namespace DatabaseObjects {
    public interface IExtension : INameable {
        string Version { get; set; }
    }
}
