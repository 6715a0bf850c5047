/*
 * Exposes one difference: status, name, property and the compared X and Y values.
 */
namespace Comparison;

public interface IDifference
{
    DiffStatus Status { get; }
    string Name { get; }
    string PropertyName { get; }
    DifferenceProperty DifferenceProperty { get; }
    
    object XValue { get; }
    object YValue { get; }

}
