/*
 * Describes an aggregate that refers to its state function, state type and argument type, each as
 * a separate name and schema string, plus an owner.
 */
namespace DatabaseObjects {
    public interface IAggregate : INameable {
        string SFuncName { get; set; }
        string SFuncSchema { get; set; }
        string STypeName { get; set; }
        string STypeSchema { get; set; }
        string ArgTypeName { get; set; }
        string ArgTypeSchema { get; set; }
        string Owner { get; set; }
    }
}
