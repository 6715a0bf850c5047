/*
 * Holds one planned script statement with its StatementType, plus either a parse tree to render or
 * text that is already rendered.
 */
using System;
using Newtonsoft.Json;
using Scripting.ParseTree;

namespace ScriptPlanning;

public class ScriptStatement
{
    public Node ParsedStatement { get; set; }
    public StatementType StatementType { get; set; }
    public string PreRenderedText { get; set; }

    public ScriptStatement(Node rootOfStatement, StatementType statementType)
    {
        ParsedStatement = rootOfStatement ?? throw new ArgumentNullException(nameof(rootOfStatement));
        StatementType = statementType ?? throw new ArgumentNullException(nameof(statementType));
    }

    /// <summary>
    /// Parameterless constructor for Newtonsoft.Json deserialization; unlike the other two
    /// constructors, it makes no non-null checks.
    /// </summary>
    [JsonConstructor]
    public ScriptStatement()
    {
    }

    public ScriptStatement(StatementType statementType, string preRenderedText)
    {
        StatementType = statementType ?? throw new ArgumentNullException(nameof(statementType));
        PreRenderedText = preRenderedText;
    }
}
