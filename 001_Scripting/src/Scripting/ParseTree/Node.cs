/*
 * Builds a parse tree of terminal tokens and non-terminal clauses and turns it back into text.
 * Node keeps its children in a private list that AddChild filters: null children and non-terminals
 * with no children are dropped, so empty clauses disappear from the tree. Tokens walks the tree
 * depth first and yields only terminals, in left-to-right order, and NodeToString joins these with
 * single spaces. Nodes yields every node in pre-order, and FindClause uses it to return the first
 * non-terminal whose value parses to the requested clause type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Scripting.ParseTree
{
    /// <summary>
    /// There are two node kinds, built on the Enumeration base: Terminal with value 1 and
    /// NonTerminal with value 2.
    /// </summary>
    public class NodeType : Enumeration<NodeType>
    {
        public NodeType(int value, string displayName) : base(value, displayName)
        {
        }

        public static NodeType Terminal = new NodeType(1, nameof(Terminal));
        public static NodeType NonTerminal = new NodeType(2, nameof(NonTerminal));
    }

    public class Node
    {
        public Node(NodeType nodeType, string nodeValue = null)
        {
            NodeType = nodeType;
            // A null value becomes the empty string, so the constructor never leaves Value null,
            // and NonTerminalType then reads an unnamed node as NONE.
            Value = nodeValue ?? string.Empty;
        }

        private IList<Node> m_Children = new List<Node>();

        /// <summary>
        /// Returns this node so that calls can be chained. A non-terminal must receive its children
        /// before it is added here; otherwise it is silently dropped.
        /// </summary>
        public Node AddChild(Node child)
        {
            if (child != null)
            {
                if (!child.IsNonTerminal || child.Children.Count != 0) //Avoid cases where non terminal without children added.
                {
                    m_Children.Add(child);
                }
            }
            return this;
        }

        public Node AddChildren(IEnumerable<Node> children)
        {
            foreach (var child in children)
            {
                AddChild(child);
            }
            return this;
        }

        public Node AddChildren(params Node[] children)
        {
            return AddChildren(children.ToList());
        }

        public string Value { get; set; }

        public NodeType NodeType { get; set; }

        public bool IsNonTerminal => NodeType == NodeType.NonTerminal;

        public IList<Node> Children => m_Children;

        [JsonIgnore]
        public NonTerminalType NonTerminalType => string.IsNullOrWhiteSpace(Value) ?  NonTerminalType.NONE : NonTerminalType.Parse(Value);

        public static string NodeToString(Node root)
        {
            return string.Join(" ", Tokens(root).Select(token => token.Value));
        }


        /// <summary>
        /// This is a recursive iterator. For a non-terminal holding terminals b and c, it yields b
        /// and then c; a non-terminal with no children yields nothing.
        /// </summary>
        public static IEnumerable<Node> Tokens(Node root)
        {
            if (root.NodeType == NodeType.Terminal)
            {
                yield return root;
                yield break;
            }

            foreach (var child in root.m_Children)
            {
                var tokens = Tokens(child);
                foreach (var item in tokens)
                {
                    yield return item;
                }
            }
            yield break;
        }

        public static IEnumerable<Node> Nodes(Node root)
        {
            yield return root;

            foreach (var child in root.m_Children)
            {
                var tokens = Nodes(child);
                foreach (var item in tokens)
                {
                    yield return item;
                }
            }
            yield break;
        }

        /// <summary>
        /// Returns the first match in pre-order, so an outer clause wins over a nested clause of
        /// the same type. Returns null when there is no match.
        /// </summary>
        public static Node FindClause(NonTerminalType clauseType, Node root)
        {
            foreach (var node in Nodes(root))
            {
                if (node.IsNonTerminal && node.NonTerminalType == clauseType)
                {
                    return node;
                }
            }
            return null;
        }
    }
}
