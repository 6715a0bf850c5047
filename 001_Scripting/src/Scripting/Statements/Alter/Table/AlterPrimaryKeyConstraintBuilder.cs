/*
 * Builds the clause that replaces a table's primary key in one ALTER TABLE statement. It drops
 * OldConstraint by name. It then wraps NewConstraint in a one-element
 * AddPrimaryKeyConstraintsDifference, so the existing AddPrimaryKeyConstraintsBuilder writes the
 * addition.
 */
using System.Collections.Generic;
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;
using Scripting.ParseTree;

namespace Scripting.Statements.Alter.Table
{      
    internal class AlterPrimaryKeyConstraintBuilder : ClauseBuilder<AlterPrimaryKeyConstraintsDifference>
    {        
        public AlterPrimaryKeyConstraintBuilder() : base(NonTerminalType.TABLE_CONSTRAINTS)
        { }

        protected override Node BuildClause(AlterPrimaryKeyConstraintsDifference constraint)
        {
            // The drop must come first, and its trailing comma separates it from the addition.
            // With old pk_a, the clause begins DROP CONSTRAINT pk_a , .
            ClauseTypeNode.AddChildren(new Node[]
            {
                NodeFactory.CreateKeywordNode(KeyWords.DROP, KeyWords.CONSTRAINT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.OldConstraint.Name)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA)
            });

            // The add builder's whole output is attached as one nested child after the comma.
            ClauseTypeNode.AddChild(new AddPrimaryKeyConstraintsBuilder().Build(new AddPrimaryKeyConstraintsDifference()
            { 
                ConstraintsToAdd = new List<IPrimaryKeyConstraint>() { constraint.NewConstraint } 
            }));
            
            return ClauseTypeNode;
        }
    }
}
