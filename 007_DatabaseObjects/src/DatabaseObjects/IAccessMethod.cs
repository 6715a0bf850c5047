/*
 * Describes an access method by its handler function name and a kind whose enum has only Index.
 */
namespace DatabaseObjects {
    public interface IAccessMethod : INameable {
        string HandlerFunction { get; set; }
        AccessMethodType AmType { get; set; }
    }
}
