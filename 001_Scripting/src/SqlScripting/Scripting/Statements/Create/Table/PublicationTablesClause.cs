/*
 * Builds the optional FOR TABLE list of a publication from its included table names.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class PublicationTablesClause : ClauseBuilder<IPublication>
    {
        public PublicationTablesClause() : base(NonTerminalType.PUBLICATION_TABLES)
        {
        }

        protected override Node BuildClause(IPublication publication)
        {
            // The list is skipped when the publication covers all tables, since that form is
            // written by the statement's FOR ALL TABLES keyword, and also when no table is
            // included.
            if (publication.AllTables || publication.IncludedTables.Count == 0)
            {
                return ClauseTypeNode;
            }

            ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.FOR),
                NodeFactory.CreateKeywordNode(KeyWords.TABLE)
            );

            for (int i=0; i<publication.IncludedTables.Count; i++)
            {
                // A comma goes before every table except the first. For example, three tables give
                // a, b, c.
                if(i > 0)
                {
                    ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
                }

                // Each table name is rendered through NameableIdentifierBuilder and appended as a
                // nested node.
                NameableIdentifierBuilder<DatabaseObjectName> nameableIdentifierBuilder = new NameableIdentifierBuilder<DatabaseObjectName>();
                ClauseTypeNode.AddChild(nameableIdentifierBuilder.Build(publication.IncludedTables[i]));
            }
            return ClauseTypeNode;
        }
    }
}
