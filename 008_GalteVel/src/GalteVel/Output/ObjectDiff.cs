/*
 * Carries one compared object's differences as init-only data: its identity, difference kind,
 * optional source and target definitions, property value pairs and nested child diffs.
 */
using Comparison.Comparers;

namespace GalteVel.Output;

/// <summary>
/// Represents a single object difference for output formatting.
/// </summary>
public class ObjectDiff
{
    public required string ObjectType { get; init; }
    public required string ObjectName { get; init; }
    public required string Schema { get; init; }
    public required DiffType DiffType { get; init; }
    public string? TableName { get; init; }   // of a trigger or policy
    public string? SourceDefinition { get; init; }
    public string? TargetDefinition { get; init; }
    public List<PropertyDiff>? PropertyDiffs { get; init; }
    /// <summary>
    /// Holds the same type again, so diffs nest into a tree; the list may be null.
    /// </summary>
    public List<ObjectDiff>? Children { get; init; }
}

public class PropertyDiff
{
    public required string PropertyName { get; init; }
    /// <summary>
    /// Either value may be null, as on the object's definitions.
    /// </summary>
    public string? SourceValue { get; init; }
    public string? TargetValue { get; init; }
}
