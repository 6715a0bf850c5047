/*
 * Builds the optional WITH (PUBLISH ...) part of a publication from its four operation flags. The
 * clause is written only when some operation is left out.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;

using System.Collections.Generic;

namespace Scripting.Statements.Create.Table
{
    public class PublicationParametersClause : ClauseBuilder<IPublication>
    {
        public PublicationParametersClause() : base(NonTerminalType.PUBLICATION_PARAMETERS)
        {
        }

        protected override Node BuildClause(IPublication publication)
        {
            // With insert, update, delete and truncate all enabled, nothing is written. Otherwise
            // the list names only the enabled operations.
            if (publication.Delete && publication.Insert && publication.Update && publication.Truncate)
            {
                return ClauseTypeNode;
            }

            List<string> values = new List<string>();
            // Names are added in a fixed order of insert, update, delete, truncate, whatever order
            // the flags are read in.
            if(publication.Insert)
            {
                values.Add("insert");
            }
            if (publication.Update)
            {
                values.Add("update");
            }
            if (publication.Delete)
            {
                values.Add("delete");
            }
            if (publication.Truncate)
            {
                values.Add("truncate");
            }
            // For example, only Insert and Delete set gives insert, delete. With no flag set, the
            // joined string is empty.
            string valuesString = string.Join(", ", values);

            ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.WITH),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
                NodeFactory.CreateExpression(KeyWords.PUBLISH, valuesString),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS)
            );
            return ClauseTypeNode;
        }
    }
}
