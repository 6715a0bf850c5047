/*
 * Holds one rendered statement's text together with the change, comparison, object name and
 * statement type it came from, as stored by FormattedScript.
 */
using Comparison;
using Comparison.Comparers.Cluster;
using ScriptPlanning;

namespace Scripting.Formatting
{
  public class FormattedStatement
  {
    public FormattedStatement()
    {
    }

    public string Name { get; set; }
    public string Schema { get; set; }
    public string Text { get; set; }
    public StatementType Description { get; set; }
    public ComparisonObjectType ObjectType { get; set; }
    public Comparison.Comparison Comparison { get; internal set; }
    public ScriptChange SourceChange { get; set; }
  }
}
