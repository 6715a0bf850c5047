/*
 * Scripts the stored privileges of a nameable object as GRANT statements, one PRIVILEGE child
 * clause for each ACL entry, all under one PRIVILEGES clause. The caller supplies the object kind
 * keyword that follows ON, and the options that can switch privileges off.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table
{
   public class PrivilegesBuilder<T> : ClauseBuilder<T> where T : INameable, IPrivileageable
   {
      /// <summary>
      /// This keyword is written after ON in every GRANT and names the kind of object.
      /// </summary>
      private KeyWords DbTypeKeyWord { get; }

      private ScriptingOptions ScriptingOptions { get; }

      public PrivilegesBuilder(KeyWords dbTypeKeyWord, ScriptingOptions scriptingOptions) : base(NonTerminalType.PRIVILEGES)
      {
         DbTypeKeyWord = dbTypeKeyWord;

         this.ScriptingOptions = scriptingOptions;
      }

      protected override Node BuildClause(T privileagable)
      {
         // If privileges are ignored, or the list is null or empty, the clause node comes back
         // with no children.
         if (!ScriptingOptions.IgnorePrivileges)
         {
            if (privileagable.Privileges != null && privileagable.Privileges.Count > 0)
            {
               // Each ACL entry gives GRANT p1 , p2 ON kind name TO grantee ; with its own
               // semicolon. So entries for two grantees make two separate statements.
               foreach (ObjectAcl acl in privileagable.Privileges)
               {
                  Node privilegeClause =
                     NodeFactory.CreateClause(NonTerminalType.PRIVILEGE)
                        .AddChildren(NodeFactory.CreateKeywordNode(KeyWords.GRANT));

                  for (int i = 0; i < acl.Privileges.Count; i++)
                  {
                     if (i > 0)
                        privilegeClause.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                     // Each privilege is treated as a DatabaseObjectName, and only its Name is
                     // written.
                     privilegeClause.AddChild(NodeFactory.CreateIdentifierNode(((DatabaseObjectName)acl.Privileges[i]).Name));

                  }

                  privilegeClause.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ON, DbTypeKeyWord),
                     NodeFactory.CreateIdentifierNode(NameUtils.GetName(privileagable)),
                     NodeFactory.CreateKeywordNode(KeyWords.TO),
                     NodeFactory.CreateIdentifierNode(NameUtils.GetName(acl.Grantee)),
                     NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON));

                  ClauseTypeNode.AddChild(privilegeClause);

               }

            }

         }

         return ClauseTypeNode;
      }

   }

}
