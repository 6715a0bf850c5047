/*
 * Builds the WITH ( ... ) storage parameter clause of a table definition. OIDS comes first when
 * the table uses it, then each storage parameter as an expression pairing its name with a typed
 * value.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table.Builders
{
   public class StorageParameterBuilder : ClauseBuilder<ITable>
   {
      public StorageParameterBuilder() : base(NonTerminalType.TABLE_STORAGE_PARAMETERS)
      {}

      protected override Node BuildClause(ITable table)
      {
         // A null parameter list gives a null node even when WithOids is set. An empty list
         // without OIDS also gives a null node.
         if (table.StorageParameters != null)
         {
            if (table.StorageParameters.Count > 0 || table.WithOids)
            {
               Node clause = ClauseTypeNode;

               clause.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.WITH),
                     NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS));

               if (table.WithOids)
                  clause.AddChildren(NodeFactory.CreateExpression(KeyWords.OIDS, table.WithOids));

               for (int i = 0; i < table.StorageParameters.Count; i++)
               {
                  // A comma goes before every parameter after the first, and before the first one
                  // too when OIDS has already been written.
                  if (i > 0 || table.WithOids)
                     clause.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                  IStorageParameter param = table.StorageParameters[i];

                  // The value's form picks the node kind. A string that parses as an int becomes a
                  // number, exactly "true" becomes a boolean, and anything else stays a string. So
                  // 70 is numeric, while "TRUE" and "false" stay strings.
                  if (int.TryParse(param.Value, out int numericValue))
                     clause.AddChildren(NodeFactory.CreateExpression(NodeFactory.CreateIdentifierNode(param.Name), numericValue));
                  else if (param.Value == "true")
                     clause.AddChildren(NodeFactory.CreateExpression(NodeFactory.CreateIdentifierNode(param.Name), true));
                  else
                     clause.AddChildren(NodeFactory.CreateExpression(NodeFactory.CreateIdentifierNode(param.Name), param.Value));

               }

               return clause.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));

            }

         }

         return NodeFactory.CreateNullNode();
      }

   }

}
