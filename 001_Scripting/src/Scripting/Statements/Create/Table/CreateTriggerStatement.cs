/*
 * Describes CREATE TRIGGER as a chain of clause builders over an ITrigger, one builder per part of
 * the statement. Optional parts return just the clause node when they do not apply, so the builder
 * sequence stays fixed: referencing tables, FOR EACH ROW, the WHEN condition and the disable
 * statement. TriggerEnabled comes after the terminator. For a disabled trigger it builds a second
 * ALTER TABLE ... DISABLE TRIGGER statement with its own terminator.
 */
using System;
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class CreateTriggerStatement : Statement<ITrigger>
    {
        /// <summary>
        /// Accepts any builder sequence; the parameterless constructor supplies the standard CREATE
        /// TRIGGER layout.
        /// </summary>
        public CreateTriggerStatement(params ClauseBuilder<ITrigger>[] clauseBuilders) : base(clauseBuilders)
        {            
        }

        public CreateTriggerStatement() : 
            this(new KeywordBuilder<ITrigger>(KeyWords.CREATE),
                new KeywordBuilder<ITrigger>(KeyWords.TRIGGER),
                new TriggerNameClause(),
                new TriggerWhenClause(),
                new TriggerEventClause(),
                new KeywordBuilder<ITrigger>(KeyWords.ON),
                new TriggerTableClause(),
                new TriggerReferencingTableClause(),
                new TriggerForEachClause(),
                new TriggerActionConditionClause(),
                new TriggerExecuteClause(),
                new StatementTerminatorBuilder<ITrigger>(),
                new TriggerEnabled()
                                    )
        { }
    }

    public class TriggerEnabled : ClauseBuilder<ITrigger>
    {
        public TriggerEnabled ( ) : base(NonTerminalType.TRIGGER_ENABLED)
        {

        }
        protected override Node BuildClause(ITrigger trigger)
        {
            // An enabled trigger contributes just the clause node, with nothing added to it.
            if ( trigger.Enabled ) return ClauseTypeNode;

            // A separate terminator builder is created here so the ALTER TABLE statement ends with
            // its own terminator node, placed as the last child of this clause.
            StatementTerminatorBuilder<ITrigger> term 
                = new StatementTerminatorBuilder<ITrigger>();

            // The table is named with the two-argument NameUtils.GetName, and the trigger with the
            // overload that takes the trigger itself, matching the disable line of
            // CreateTriggerSqlWriter.
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode (KeyWords.ALTER, KeyWords.TABLE),
                NodeFactory.CreateIdentifierNode ( 
                    NameUtils.GetName(trigger.SchemaName, trigger.RelationName ) ),
                NodeFactory.CreateKeywordNode ( KeyWords.DISABLE, KeyWords.TRIGGER ),
                NodeFactory.CreateIdentifierNode(
                    NameUtils.GetName(trigger) ),
                term.Build ( trigger )
                );
        }
    }
    public class TriggerExecuteClause : ClauseBuilder<ITrigger>
    {
        public TriggerExecuteClause()  : base(NonTerminalType.TRIGGER_EXECUTE)
        {

        }
        /// <summary>
        /// Writes EXECUTE PROCEDURE, the function name built from FunctionSchema and FunctionName,
        /// and an empty pair of parentheses, so no arguments are passed.
        /// </summary>
        protected override Node BuildClause(ITrigger trigger)
        {
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode (KeyWords.EXECUTE, KeyWords.PROCEDURE ),

                NodeFactory.CreateIdentifierNode ( 
                    NameUtils.GetName(
                        trigger.FunctionSchema, trigger.FunctionName
                        )), 

                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS)
                );
        }
    }
    public class TriggerReferencingTableClause : ClauseBuilder<ITrigger>
    {
        public TriggerReferencingTableClause():base(NonTerminalType.TRIGGER_REFERENCING_TABLE)
        {
        }

        protected override Node BuildClause(ITrigger trigger)
        {


            bool isOldReferenced =
                ! String.IsNullOrWhiteSpace(trigger.ReferencingOldTable);
            bool isNewReferenced =
                ! String.IsNullOrWhiteSpace(trigger.ReferencingNewTable);

            // With neither transition table set, the clause adds nothing and REFERENCING is
            // omitted.
            if ( ! isNewReferenced && ! isOldReferenced) return ClauseTypeNode;

            ClauseTypeNode.AddChildren(

                NodeFactory.CreateKeywordNode(KeyWords.REFERENCING));

            // NEW comes before OLD when both are set, and each table name is added as a raw
            // terminal, not through NameUtils.GetName.
            if ( isNewReferenced )
            {
                ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.NEW, KeyWords.TABLE, KeyWords.AS),
                NodeFactory.CreateTerminal ( trigger.ReferencingNewTable )                    
                );
            }

            if ( isOldReferenced )
            {
                ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.OLD, KeyWords.TABLE, KeyWords.AS),
                NodeFactory.CreateTerminal ( trigger.ReferencingOldTable )
                );
            }
            return ClauseTypeNode;
        }
    }
    public class TriggerTableClause  : ClauseBuilder<ITrigger>
    {
        public TriggerTableClause()  : base(NonTerminalType.TRIGGER_TABLE)
        {

        }
        /// <summary>
        /// Schema and relation pass through NameUtils.GetName separately and are joined by a dot
        /// node, as in the ON line of CreateTriggerSqlWriter.
        /// </summary>
        protected override Node BuildClause(ITrigger trigger)
        {
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateIdentifierNode(
                    NameUtils.GetName( trigger.SchemaName )),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.DOT),
                NodeFactory.CreateIdentifierNode(
                    NameUtils.GetName(trigger.RelationName)));
        }
    }
    public class TriggerWhenClause : ClauseBuilder<ITrigger>
    {
        public TriggerWhenClause() : base(NonTerminalType.TRIGGER_WHEN)
        {
        }

        /// <summary>
        /// Returns a keyword node directly instead of adding children to the clause node.
        /// </summary>
        protected override Node BuildClause(ITrigger trigger)
        {
            switch ( trigger.When )
            {
                case TriggerWhen.BEFORE:
                    return NodeFactory.CreateKeywordNode(KeyWords.BEFORE);
                case TriggerWhen.AFTER:
                    return NodeFactory.CreateKeywordNode(KeyWords.AFTER );
                case TriggerWhen.INSTEAD:
                    return NodeFactory.CreateKeywordNode(KeyWords.INSTEAD, KeyWords.OF);
            }
            // Values outside BEFORE, AFTER and INSTEAD throw NotImplementedException, whereas
            // CreateTriggerSqlWriter writes any such value as INSTEAD OF.
            throw new NotImplementedException();
        }
    }
    public class TriggerNameClause : ClauseBuilder<ITrigger>
    {
        public TriggerNameClause() : base(NonTerminalType.TRIGGER_NAME)
        {
        }

        protected override Node BuildClause(ITrigger trigger)
        {
            // Returns the name identifier itself rather than the clause node.
            return NodeFactory.CreateIdentifierNode(
                NameUtils.GetName(trigger.Name));
        }
    }

    public class TriggerForEachClause : ClauseBuilder<ITrigger>
    {
        public TriggerForEachClause() : base(NonTerminalType.TRIGGER_FOR_EACH)
        {
        }

        protected override Node BuildClause(ITrigger trigger)
        {
            // Statement-level triggers return the clause node, so FOR EACH STATEMENT is never
            // written; every other value gives FOR EACH ROW as a keyword node returned in place of
            // the clause node.
            if (trigger.ForEach == TriggerForEach.STATEMENT) return ClauseTypeNode;
            return NodeFactory.CreateKeywordNode( KeyWords.FOR, KeyWords.EACH, KeyWords.ROW );
        }
    }

    public class TriggerActionConditionClause : ClauseBuilder<ITrigger>
    {
        public TriggerActionConditionClause() : base(NonTerminalType.TRIGGER_ACTION_CONDITION)
        {
        }

        protected override Node BuildClause(ITrigger trigger)
        {
            // A null, empty or whitespace condition adds nothing; otherwise WHEN is followed by
            // the condition as one raw terminal, written verbatim.
            if (String.IsNullOrWhiteSpace(trigger.ActionCondition)) return ClauseTypeNode;
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode ( KeyWords.WHEN ),
                NodeFactory.CreateTerminal ( trigger.ActionCondition ) );
        }
    }
    public class TriggerEventClause : ClauseBuilder<ITrigger>
    {
        public TriggerEventClause() : base(NonTerminalType.TRIGGER_EVENT)
        {
        }

        protected override Node BuildClause(ITrigger trigger)
        {
            for (int i = 0; i < trigger.Events.Count; i++ )
            {
                // OR is added before every event after the first, so three events read INSERT OR
                // UPDATE OR DELETE.
                if ( i > 0 )
                {
                    ClauseTypeNode.AddChild ( NodeFactory.CreateKeywordNode ( KeyWords.OR ) );
                }
                // Names are matched exactly and case-sensitively against four values; any other
                // name adds no keyword, though the OR before it has already been added.
                switch (trigger.Events[i].Name)
                {
                    case "DELETE":
                        ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.DELETE));
                        break;
                    case "INSERT":
                        ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.INSERT));
                        break;
                    case "UPDATE":
                        ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.UPDATE));
                        break;
                    case "TRUNCATE":
                        ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.TRUNCATE));
                        break;
                }
            }
            return ClauseTypeNode;
        }
    }
}
