/*
 * Turns an INameable object into a COMMENT clause node whose children are COMMENT ON, the object
 * kind picked by the supplied function, the object's identifier, IS, the comment text or NULL, and
 * a semicolon.
 */
using System;
using DatabaseObjects;
using Scripting.ParseTree;

namespace Scripting.Statements.Clauses;

public class CommentOnObjectBuilder<T> : ClauseBuilder<T> where T : INameable
{
    private readonly Func<T, KeyWords> getObjectType;
    private readonly bool skipNullComments;

    public CommentOnObjectBuilder(Func<T, KeyWords> getObjectType, bool skipNullComments = true) : base(
        NonTerminalType.COMMENT)
    {
        this.getObjectType = getObjectType;
        this.skipNullComments = skipNullComments;
    }

    protected override Node BuildClause(T objectWithComment)
    {
        // Whitespace-only comments count as blank. When skipping is on, a blank comment yields the
        // clause node with no children. When it is off, the statement sets the comment to NULL.
        if (string.IsNullOrWhiteSpace(objectWithComment.Comment) && skipNullComments) return ClauseTypeNode!;

        var identifierBuilder = new NameableIdentifierBuilder<T>();
        // Single quotes are doubled so the text stays one string literal, e.g. It's becomes It''s.
        var comment = string.IsNullOrWhiteSpace(objectWithComment.Comment)
            ? NodeFactory.CreateKeywordNode(KeyWords.NULL)
            : NodeFactory.CreateStringConstantNode(objectWithComment.Comment.Replace("'", "''"));
        return ClauseTypeNode!.AddChildren([
            NodeFactory.CreateKeywordNode(KeyWords.COMMENT, KeyWords.ON, getObjectType(objectWithComment)),
            identifierBuilder.Build(objectWithComment),
            NodeFactory.CreateKeywordNode(KeyWords.IS),
            comment,
            NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON, "")
        ]);
    }
}
