/*
 * Appends the type modifiers after the data type name of a column definition. These are the
 * length, or the precision and scale, in parentheses, then one pair of square brackets for each
 * array dimension.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
   public class DataTypeLengthBuilder : ClauseBuilder<IColumn>
   {
      public DataTypeLengthBuilder() : base(NonTerminalType.COLUMN_DATATYPE_LENGTH)
      {}

      protected override Node BuildClause(IColumn column)
      {
         // Length takes priority over precision, so a column with MaxLength 50 gives ( 50 ) and no
         // precision is written.
         if (column.HasLength)
         {
            ClauseTypeNode.AddChildren(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
                                       NodeFactory.CreateNumberConstantNode(column.MaxLength),
                                       NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));
         }
         else if (column.HasPrecision && !column.IsArray && !DataType.IsTimeType(column.DataType))
         {
            ClauseTypeNode.AddChildren(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
                                       NodeFactory.CreateNumberConstantNode(column.Precision),
                                       NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                                       NodeFactory.CreateNumberConstantNode(column.Scale),
                                       NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));
         }

         if (column.IsArray)
         {
            // NumDimensions 2 gives [ ] [ ]. An array column with zero dimensions gets no brackets
            // at all.
            for (int i = 0; i < column.NumDimensions; i++)
            {
               ClauseTypeNode.AddChildren(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_SQUARE_BRACKETS),
                                          NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_SQUARE_BRACKETS));
            }
         }

         return ClauseTypeNode;

      }

   }

}
