/*
 * Turns parsed statement trees into text by walking each node recursively: terminal values pass
 * through a rule chosen by their exact text, and each non-terminal collects all its children's
 * strings before the rule for its node type rewrites them. A formatter handles one statement type,
 * or every type when set to AnyStatement, and statements carrying pre-rendered text skip the tree
 * walk altogether. Results go either into a FormattedScript or back as a single concatenated
 * string.
 */
using Scripting.ParseTree;
using ScriptPlanning;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scripting.Formatting
{
    public class Formatter
    {
        public StatementType HandledStatementType { get; private set; }

        private Dictionary<NonTerminalType, IFormattingRule> NodeRules { get; set; }

        public Formatter(StatementType handledStatementType, IEnumerable<IFormattingRule> nodeRules = null, IEnumerable<ValueFormattingRule> valueRules = null)
        {
            HandledStatementType = handledStatementType ?? throw new ArgumentNullException(nameof(handledStatementType));
            nodeRules = nodeRules ?? new List<IFormattingRule>();
            valueRules = valueRules ?? new List<ValueFormattingRule>();
            // ToDictionary throws on two rules for the same node type, and the Add calls below
            // throw if the caller already supplied a rule for STATEMENT, STATEMENT_TERMINATOR or
            // STRING_CONSTANT.
            NodeRules = nodeRules.ToDictionary(r => r.NodeType, r => r);
            NodeRules.Add(NonTerminalType.STATEMENT, new DecoratorFormattingRule(FormattingRules.Trim));
            NodeRules.Add(NonTerminalType.STATEMENT_TERMINATOR, new DecoratorFormattingRule(FormattingRules.Trim));
            NodeRules.Add(NonTerminalType.STRING_CONSTANT, new DecoratorFormattingRule(FormattingRules.Quote));
            // Value rules are keyed by exact terminal text; duplicates throw here.
            ValueRules = valueRules.ToDictionary(r => r.Value, r => r);
        }

        private Dictionary<string, ValueFormattingRule> ValueRules { get; set; }

        public bool Format(ScriptChange change, FormattedScript formattedScript)
        {
            // Pre-rendered text is added before the type check, so any formatter accepts it.
            if (change.Statement.PreRenderedText != null)
            {
                formattedScript.AddText(change, change.Statement.PreRenderedText);
                return true;
            }
            // A mismatched type returns false and leaves the script untouched.
            if (HandledStatementType != StatementType.AnyStatement && change.Statement.StatementType != this.HandledStatementType)
                return false;
            var formattedText = FormatTree(change.Statement.ParsedStatement);
            formattedScript.AddText(change, string.Concat(formattedText));
            return true;
        }

        public string Format(ScriptStatement statement)
        {
            if (statement.PreRenderedText != null)
                return statement.PreRenderedText;
            if (HandledStatementType != StatementType.AnyStatement && statement.StatementType != this.HandledStatementType)
                return string.Empty;
            var formattedText = FormatTree(statement.ParsedStatement);
            return string.Concat(formattedText);
        }

        public void Format(Node statement, FormattedScript formattedScript)
        {
            // There is no pre-rendered or type check here; the tree is always formatted.
            var formattedText = FormatTree(statement);
            formattedScript.AddText(statement, string.Concat(formattedText));
        }

        private IEnumerable<string> FormatTree(Node rootNode)
        {
            if (rootNode.IsNonTerminal)
            {
                NodeRules.TryGetValue(rootNode.NonTerminalType, out IFormattingRule rule);
                // Node types without their own rule share the static default decorator.
                rule = rule ?? this.DefaultFormattingRule;
                // Children are fully formatted into a list first because the node rule works on
                // the whole sequence at once.
                List<string> childFormatted = new List<string>();
                foreach (var child in rootNode.Children)
                {
                    childFormatted.AddRange(FormatTree(child));
                }
                foreach (var formattedNode in rule.Format(childFormatted))
                {
                    yield return formattedNode;
                }
            }
            else
            {
                var value = rootNode.Value;
                ValueRules.TryGetValue(value, out ValueFormattingRule rule);
                rule = rule ?? this.DefaultValueFormattingRule;
                var ruleResult = rule.Format(value);
                foreach (var formattedValue in ruleResult)
                {
                    yield return formattedValue;
                }
            }

        }

        private IFormattingRule DefaultFormattingRule
        {
            get
            {
                return DecoratorFormattingRule.DefaultFormattingRule;
            }
        }

        private ValueFormattingRule DefaultValueFormattingRule
        {
            get
            {
                // A new instance is built for each terminal that lacks its own rule.
                return new ValueFormattingRule { SpaceBefore = true };
            }
        }
    }
}
