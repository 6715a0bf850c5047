/*
 * Scripts CREATE EVENT TRIGGER as a fixed sequence of clause builders. It writes the trigger name,
 * ON with the event name, EXECUTE PROCEDURE with the function name and an empty argument list, and
 * then a terminator. The params constructor accepts any other sequence, and the parameterless one
 * chains to it with this default order.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class CreateEventTriggerStatement : Statement<IEventTrigger>
    {
        public CreateEventTriggerStatement(params ClauseBuilder<IEventTrigger>[] clauseBuilders) : base(clauseBuilders)
        {
        }
        /// <summary>
        /// The parentheses come from two separate special-character builders with nothing between
        /// them, so the procedure call is always written without arguments.
        /// </summary>
        public CreateEventTriggerStatement() : this(

               new KeywordBuilder<IEventTrigger>(KeyWords.CREATE),
               new KeywordBuilder<IEventTrigger>(KeyWords.EVENT_TRIGGER),
               new NameableIdentifierBuilder<IEventTrigger>(),
               new KeywordBuilder<IEventTrigger>(KeyWords.ON),
               new IdentifierBuilder<IEventTrigger>(e => e.EventName),
               new KeywordBuilder<IEventTrigger>(KeyWords.EXECUTE),
               new KeywordBuilder<IEventTrigger>(KeyWords.PROCEDURE),
               new IdentifierBuilder<IEventTrigger>(e => e.FunctionName),
               new SpecialCharacterBuilder<IEventTrigger>(SpecialCharacterTypes.OPEN_PARENTHESIS),
               new SpecialCharacterBuilder<IEventTrigger>(SpecialCharacterTypes.CLOSE_PARENTHESIS),
               new StatementTerminatorBuilder<IEventTrigger>()
        )
        {
        }
    }
}
