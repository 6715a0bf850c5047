/*
 * Records one property-level result for a pair: the two owning objects, the property's name, both
 * values and a status.
 */
using Comparing.ComparableDatabaseObjects.Interfaces;
using DatabaseObjects;
using Newtonsoft.Json;
using Utils;

namespace Comparison.Difference;

public class Difference<T>: IDifference where T: INameable
{
    public T X { get; set; }
    public T Y { get; set; }

    public string PropertyName { get; set; }
    public object XValue { get; set; }
    public object YValue { get; set; }

    /// <summary>
    /// Computed from PropertyName on every read through the Enumeration parser, and left out of
    /// JSON so only the string is serialized.
    /// </summary>
    [JsonIgnore]
    public DifferenceProperty DifferenceProperty => Enumeration<DifferenceProperty, int>.Parse(PropertyName);

    [JsonConstructor]
    public Difference() { }
    
    public Difference(Comparison<T> comparison, string propertyName)
    {
        X = comparison.X;
        Y = comparison.Y;
        PropertyName = propertyName;
    }

    public DiffStatus Status { get; set; }

    public string Name => PropertyName ?? "";
}
