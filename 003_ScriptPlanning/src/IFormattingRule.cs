namespace Scripting.Formatting;

/// <summary>
/// Knows how to format the tokens of a given node type
/// </summary>
public interface IFormattingRule
{
    NonTerminalType NodeType { get; set; }

    /// <summary>
    /// Rewrites the tokens of a node whose type is NodeType.
    /// </summary>
    IEnumerable<string> Format(IEnumerable<string> tokens);
}
