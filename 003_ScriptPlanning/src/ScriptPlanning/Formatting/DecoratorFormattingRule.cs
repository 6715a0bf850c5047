using System.Collections.Generic;

namespace Scripting.Formatting
{
    /// <summary>
    /// Chains formatting: when a wrapped rule is given, its output becomes the input of MyRule, so
    /// the innermost rule runs first.
    /// </summary>
    public class DecoratorFormattingRule : IFormattingRule
    {
        /// <summary>
        /// A rule that takes the enumeration of strings that makes up a formatted node and returns the formatted version of those strings
        /// </summary>
        /// <value>The formatting rule.</value>
        private System.Func<IEnumerable<string>, IEnumerable<string>> MyRule { get; set; }
        private IFormattingRule WrappedRule { get; set; }

        public DecoratorFormattingRule(System.Func<IEnumerable<string>, IEnumerable<string>> rule, IFormattingRule wrappedRule = null)
        {
            MyRule = rule;
            WrappedRule = wrappedRule;
        }

        public NonTerminalType NodeType { get; set; }

        public IEnumerable<string> Format(IEnumerable<string> tokens)
        {
            // The wrapped rule must run before MyRule; swapping them would apply the outer
            // formatting first.
            if (WrappedRule != null)
                tokens = WrappedRule.Format(tokens);

            return MyRule(tokens);
        }

        /// <summary>
        /// Shared instance used for any node without its own rule; its NodeType is never set here.
        /// </summary>
        public static IFormattingRule DefaultFormattingRule = new DecoratorFormattingRule(FormattingRules.Default);
    }
}
