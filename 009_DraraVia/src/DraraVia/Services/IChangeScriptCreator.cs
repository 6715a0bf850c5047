/*
 * Declares building a script plan from comparison results in one direction, using object
 * dependencies and scripting options. Optional arguments turn off dependency calculation or
 * transaction statements, supply rule-table dependencies and sequence ownerships, and pass a
 * models querier.
 */
using System.Collections.Generic; 
using Catalogs; 
using Comparison;
using Scripting.Statements.Create.Table; 
using ScriptPlanning; 
 
namespace DraraVia.Services; 
 
public interface IChangeScriptCreator
{
    ScriptPlan CreateChangeScript(
        IEnumerable<Comparison.Comparison> comparisonResult,
        ScriptingDirection direction,
        IList<PgDepend> dependencies,
        ScriptingOptions scriptingOptions,
        IComparisonModelsQuerier comparisonModelsQuerier = null,
        bool calculateDependencies = true,
        bool includeTransactionStatements = true,
        IList<RuleTableDependency> ruleDependencies = null,
        IList<SequenceOwnership> sequenceOwnerships = null);
}
