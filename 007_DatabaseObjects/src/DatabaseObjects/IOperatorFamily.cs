/*
 * Describes an operator family by the name of its access method and its owner.
 */
namespace DatabaseObjects {
    public interface IOperatorFamily : INameable {
        string Owner { get; set; }
        string AccessMethod { get; set; }
    }
}
