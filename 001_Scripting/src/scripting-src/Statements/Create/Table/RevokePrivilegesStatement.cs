/*
 * Builds a REVOKE clause from a privileges difference. The statement pairs this builder with a
 * terminator builder. The builder emits REVOKE, the privilege identifiers separated by commas, ON,
 * an object-type word, the object name, FROM and the grantee. When the privilege list is empty, it
 * adds nothing and returns ClauseTypeNode unchanged.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;
using System.Collections.Generic;
using Comparison.Comparers.Cluster;
using Scripting.Differences.Interfaces;

namespace Scripting.Statements.Create.Table
{
   public class RevokePrivilegesStatement : Statement<NewPrivilegesDifference>
   {
      public RevokePrivilegesStatement()
         : base(new RevokePrivilegesBuilder(), new StatementTerminatorBuilder<NewPrivilegesDifference>())
      {}

   }

   public class RevokePrivilegesBuilder : ClauseBuilder<NewPrivilegesDifference>
   {
      public RevokePrivilegesBuilder() : base(NonTerminalType.PRIVILEGES)
      {}

      protected override Node BuildClause(NewPrivilegesDifference newPrivileges)
      {
         if (newPrivileges.Privileges.Count > 0)
         {
            ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.REVOKE));

            for (int i = 0; i < newPrivileges.Privileges.Count; i++)
            {
               // A comma goes only before the second and later privileges, so three privileges
               // give p1 , p2 , p3 with no leading or trailing comma.
               if (i > 0)
                  ClauseTypeNode.AddChildren(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

               ClauseTypeNode.AddChildren(NodeFactory.CreateIdentifierNode(newPrivileges.Privileges[i]));

            }

            // Composite types and enums are written as TYPE; any other object type uses its
            // display name in upper case.
            List<ComparisonObjectType> typesWithoutSchema = new List<ComparisonObjectType> { ComparisonObjectType.CompositeType, ComparisonObjectType.Enum };

            // Functions and procedures get SchemaName and Name joined with a plain dot, while
            // other objects are named through NameUtils.GetName.
            ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ON),
                  NodeFactory.CreateIdentifierNode(typesWithoutSchema.Contains(newPrivileges.ComparisonObjectType) ? "TYPE" : newPrivileges.ComparisonObjectType.DisplayName.ToUpper()),
                  NodeFactory.CreateIdentifierNode(newPrivileges.ComparisonObjectType == ComparisonObjectType.Function || newPrivileges.ComparisonObjectType == ComparisonObjectType.Procedure
                    ? newPrivileges.SchemaName + "." + newPrivileges.Name
                    : NameUtils.GetName(new DatabaseObjectName() { Name = newPrivileges.Name, SchemaName = newPrivileges.SchemaName })),
                  NodeFactory.CreateKeywordNode(KeyWords.FROM),
                  NodeFactory.CreateIdentifierNode(newPrivileges.Grantee));

         }

         return ClauseTypeNode;
      }

   }

}
