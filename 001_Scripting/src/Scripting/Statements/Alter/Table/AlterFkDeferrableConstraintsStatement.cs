/*
 * Writes the ALTER CONSTRAINT clause for one foreign key whose deferral settings changed. It names
 * the constraint, then emits only the settings whose difference flags are set.
 */
using DatabaseObjects;
using Utils;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

internal class AlterFkDeferrableConstraintsBuilder : ClauseBuilder<AlterFkDeferrabilityDifference>
{
    public AlterFkDeferrableConstraintsBuilder()
        : base(NonTerminalType.TABLE_CONSTRAINTS)
    {
    }

    protected override Node BuildClause(AlterFkDeferrabilityDifference constraint)
    {
        ClauseTypeNode.AddChildren(
            NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.CONSTRAINT),
            NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.ConstraintToAlter.Name)));

        // Nothing is written when deferrability is unchanged. Otherwise, the constraint's
        // Deferrable value chooses between DEFERRABLE and NOT DEFERRABLE.
        if (constraint.DeferrableDifferent)
        {
            ClauseTypeNode.AddChild(constraint.ConstraintToAlter.Deferrable
                ? NodeFactory.CreateKeywordNode(KeyWords.DEFERRABLE)
                : NodeFactory.CreateKeywordNode(KeyWords.NOT, KeyWords.DEFERRABLE));
        }

        // This check is independent of the one above. With both flags set, Deferrable true and
        // InitiallyDeferred false, the clause reads ALTER CONSTRAINT fk DEFERRABLE INITIALLY
        // IMMEDIATE. With neither flag set, only the name follows ALTER CONSTRAINT.
        if (constraint.InitiallyDeferredDifferent)
        {
            ClauseTypeNode.AddChild(constraint.ConstraintToAlter.InitiallyDeferred
                ? NodeFactory.CreateKeywordNode(KeyWords.INITIALLYDEFERRED)
                : NodeFactory.CreateKeywordNode(KeyWords.INITIALLY, KeyWords.IMMEDIATE));
        }

        return ClauseTypeNode;
    }
}
