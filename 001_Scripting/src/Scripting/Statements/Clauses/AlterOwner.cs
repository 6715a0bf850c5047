/*
 * Builds the ALTER object-type name OWNER TO owner; statement for a named object as parse-tree
 * nodes placed under an OBJECT_OWNER clause node.
 */
using System;
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Create.Table;

namespace Scripting.Statements.Clauses;

public class AlterOwner<T> : ClauseBuilder<T> where T : INameable
{
    private ScriptingOptions Options { get; }
    private KeyWords ObjectType { get; }
    private Func<T, string>? GetOwner { get; }

    public AlterOwner(ScriptingOptions options, KeyWords objectType, Func<T, string>? getOwner = null) : base(
        NonTerminalType.OBJECT_OWNER)
    {
        Options = options;
        ObjectType = objectType;
        GetOwner = getOwner;
    }

    protected override Node BuildClause(T ownedObject)
    {
        // When owners are ignored or no owner getter was given, the empty clause node is returned,
        // so the clause contributes nothing.
        if (Options.IgnoreOwner || GetOwner == null) return ClauseTypeNode!;
        var identifierBuilder = new NameableIdentifierBuilder<T>();
        // Children are added in statement order, and the terminator builder supplies the closing
        // semicolon.
        return ClauseTypeNode!.AddChildren([
            NodeFactory.CreateKeywordNode(KeyWords.ALTER, ObjectType),
            identifierBuilder.Build(ownedObject),
            NodeFactory.CreateKeywordNode(KeyWords.OWNER, KeyWords.TO),
            NodeFactory.CreateIdentifierNode(GetOwner(ownedObject)),
            new StatementTerminatorBuilder<T>().Build(ownedObject)
        ]);
    }
}
