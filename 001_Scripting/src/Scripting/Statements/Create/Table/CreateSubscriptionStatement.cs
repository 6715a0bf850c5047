/*
 * Assembles a CREATE SUBSCRIPTION statement for an ISubscription from a fixed sequence of clause
 * builders. The parameterless constructor chains the keywords, the subscription name, the
 * connection string constant and then two custom clauses. One clause lists the subscribed
 * publications. The other emits a WITH list only for settings that differ from enabled with
 * synchronous_commit OFF. Each custom clause fills its inherited ClauseTypeNode and returns it,
 * with no children when it has nothing to add.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class CreateSubscriptionStatement : Statement<ISubscription>
    {
        /// <summary>
        /// Accepts any builder sequence, so a caller can assemble a variant statement; the
        /// parameterless constructor below supplies the standard one.
        /// </summary>
        public CreateSubscriptionStatement(params ClauseBuilder<ISubscription>[] clauseBuilders) : base(clauseBuilders)
        {

        }

        public CreateSubscriptionStatement() : this(
            
            new KeywordBuilder<ISubscription>(KeyWords.CREATE),
            new KeywordBuilder<ISubscription>(KeyWords.SUBSCRIPTION),
            new NameableIdentifierBuilder<ISubscription>(),
            new KeywordBuilder<ISubscription>(KeyWords.CONNECTION),
            new StringConstantNodeBuilder<ISubscription>(s => s.ConnectionString),
            new SubscriptionPublicationClause(),
            new SubscriptionParametersClause(),
            new StatementTerminatorBuilder<ISubscription>())
        {

        }
    }

    public class SubscriptionParametersClause : ClauseBuilder<ISubscription>
    {

        public SubscriptionParametersClause() : base(NonTerminalType.SUBSCRIPTION_PARAMETERS) { }

        protected override ParseTree.Node BuildClause(ISubscription subscription)
        {
            // Only specify the WITH options when a parameter deviates from its default.
            // If both parameters are still at their defaults, leave the clause empty.
            if (subscription.Enabled && subscription.SyncCommitValue == SyncCommit.OFF)
            {
                return ClauseTypeNode;
            }

            ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.WITH), NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS, ""));

            // enabled is written first, so the synchronous_commit branch below must know whether
            // it follows an entry and needs a separating comma.
            if (!subscription.Enabled)
            {
                ClauseTypeNode.AddChild(NodeFactory.CreateExpression(NodeFactory.CreateIdentifierNode("enabled"), false));
            }

            if (subscription.SyncCommitValue != SyncCommit.OFF)
            {
                // Example: Enabled false with SyncCommitValue not OFF gives WITH ( enabled, comma,
                // synchronous_commit ); Enabled true gives WITH ( synchronous_commit ) with no
                // comma.
                if (!subscription.Enabled)
                {
                    ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA, ""));
                }
                ClauseTypeNode.AddChild(NodeFactory.CreateExpression(NodeFactory.CreateIdentifierNode("synchronous_commit"), subscription.SyncCommitValue));
            }

            return ClauseTypeNode.AddChildren(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS, ""));

        }

    }

    public class SubscriptionPublicationClause : ClauseBuilder<ISubscription>
    {

        public SubscriptionPublicationClause() : base (NonTerminalType.SUBSCRIPTION_PUBLICATION) { }

        protected override ParseTree.Node BuildClause(ISubscription subscription)
        {

            // With no publications the clause node is returned without children, so no PUBLICATION
            // keyword appears.
            if (subscription.Publications.Count == 0)
            {
                return ClauseTypeNode;
            }

            ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.PUBLICATION));

            for (int i = 0; i < subscription.Publications.Count; i++)
            {
                // A comma goes before every entry except the first, so three publications produce
                // PUBLICATION p1 , p2 , p3.
                if (i > 0)
                { 
                    ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA, ""));
                }
                // Each publication name is rendered by its own NameableIdentifierBuilder, the same
                // builder type the statement uses for the subscription name.
                var builder = new NameableIdentifierBuilder<DatabaseObjectName>();
                ClauseTypeNode.AddChild(builder.Build(subscription.Publications[i]));
            }

            return ClauseTypeNode;

        }

    }

}
