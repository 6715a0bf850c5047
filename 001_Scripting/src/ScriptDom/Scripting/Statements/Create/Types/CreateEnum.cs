/*
 * Scripts the creation of an enum type. CreateEnumBuilder takes the enum to create out of a
 * drop-and-recreate difference and hands it to a new CreateEnumStatement. That statement lists its
 * clause builders in output order: CREATE TYPE name AS ENUM, the label list and a terminator, then
 * a comment-on-object clause and an owner change. EnumLabelsClause writes the labels in list
 * order.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders;

namespace Scripting.Statements.Create.Table
{
    public class CreateEnumBuilder : ClauseBuilder<DropAndRecreateEnum>
    {
        /// <summary>
        /// The options are kept only to be passed to each CreateEnumStatement that is built.
        /// </summary>
        public CreateEnumBuilder(ScriptingOptions scriptingOptions) : base(NonTerminalType.CREATE_ENUM) => ScriptingOptions = scriptingOptions;
        public ScriptingOptions ScriptingOptions { get; }

        protected override Node BuildClause(DropAndRecreateEnum dropAndRecreateEnum)
        {
            var createEnumStatement = new CreateEnumStatement(ScriptingOptions);
            // Only EnumToCreate is read from the difference; this builder does not script the drop
            // side.
            return createEnumStatement.Build(dropAndRecreateEnum.EnumToCreate);
        }
    }

    public class CreateEnumStatement : Statement<IEnum>
    {
        /// <summary>
        /// Null options are replaced with defaults before reaching AlterOwner, which reads the
        /// owner through s =&gt; s.Owner. The comment builder always uses the TYPE keyword.
        /// </summary>
        public CreateEnumStatement(ScriptingOptions scriptingOptions) :
            base(new ClauseBuilder<IEnum>[]
            {
                   new KeywordBuilder<IEnum>(KeyWords.CREATE),
                   new KeywordBuilder<IEnum>(KeyWords.TYPE),
                   new NameableIdentifierBuilder<IEnum>(),
                   new KeywordBuilder<IEnum>(KeyWords.AS),
                   new KeywordBuilder<IEnum>(KeyWords.ENUM),
                   new EnumLabelsClause(),
                   new StatementTerminatorBuilder<IEnum>(),
                   new CommentOnObjectBuilder<IEnum>( oper => KeyWords.TYPE),
                   new AlterOwner<IEnum>( scriptingOptions ?? new ScriptingOptions(), KeyWords.TYPE, s => s.Owner)
            })
        { }
    }

    public class EnumLabelsClause : ClauseBuilder<IEnum>
    {
        public EnumLabelsClause() : base(NonTerminalType.ENUM_LABELS) { }
        protected override Node BuildClause(IEnum enumType)
        {
            ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS));
            // Labels x and y give the children (, x, comma, y, ), with each label as a string
            // constant. An empty label list still produces the two parentheses.
            for (var i = 0; i < enumType.Labels.Count; i++)
            {
                if (i > 0)
                    ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                ClauseTypeNode.AddChild(NodeFactory.CreateStringConstantNode(enumType.Labels[i].Name));
            }
            return ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));
        }
    }
}
