/*
 * Builds the IS_TEMPLATE option of ALTER DATABASE ... WITH from an options difference.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database.Builders
{
    internal class AlterDatabaseIsTemplateBuilder() : ClauseBuilder<IDatabaseOptionsDifference>(NonTerminalType.DATABASE_IS_TEMPLATE)
    {
        protected override ParseTree.Node? BuildClause(IDatabaseOptionsDifference optionsDifference)
        {
            // A clause is produced only when the template flag differs, and null is returned
            // otherwise.
            if (optionsDifference.IsTemplateDifferent)
                return NodeFactory.CreateExpression(KeyWords.IS_TEMPLATE, optionsDifference.IsTemplateValue);

            return null;
        }
    }
}
