/*
 * Describes one function argument by its type name, array flag, mode and default text.
 */
namespace DatabaseObjects {
    public interface IFunctionArgument : INameable {
        string ArgumentType { get; set; }
        bool IsArray { get; set; }
        ArgMode ArgumentMode { get; set; }
        string Default { get; set; }
    }
}
