/*
 * Describes an operator whose function, operand types, negator, commutator, restrict and join
 * functions are all name records, plus hash and merge flags and an owner.
 */
namespace DatabaseObjects {
    public interface IOperator : INameable
    {
        IFunctionName Function { get; set; }
        IDataTypeName LeftType { get; set; }
        IDataTypeName RightType { get; set; }
        IOperatorName Negator { get; set; }
        IOperatorName Commutator { get; set; }
        IFunctionName Restrict { get; set; }
        IFunctionName Join { get; set; }
        bool Hashes { get; set; }
        bool Merges { get; set; }
        string Owner { get; set; }
    }
}
