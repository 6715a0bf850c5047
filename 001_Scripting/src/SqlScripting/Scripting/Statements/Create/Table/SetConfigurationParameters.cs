/*
 * Wraps SetParametersClause as a statement whose single clause renders the configuration
 * parameters.
 */
using DatabaseObjects;

using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class SetConfigurationParameters : Statement<IConfigurationParameters>
    {
        public SetConfigurationParameters() : base(
            new SetParametersClause()
            )
        {
        }
    }
}
