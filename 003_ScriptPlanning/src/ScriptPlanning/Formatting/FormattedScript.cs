/*
 * Collects formatted statement text in order and renders it either as one script string or as a
 * list of separate statements. Formatter adds entries through AddText, InsertHeader puts a header
 * entry in front of all others, and ScriptText or ScriptStatements read the list back, optionally
 * filtered by position.
 */
using Scripting.ParseTree;
using ScriptPlanning;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Scripting.Formatting
{
  public class FormattedScript
  {
    private List<FormattedStatement> m_FormattedStatements = new List<FormattedStatement>();

    public FormattedScript()
    {
    }

    public void AddText(ScriptChange scriptChange, string formattedStatement)
    {
      StatementType statementType = scriptChange.Statement.StatementType;
      if (statementType == StatementType.SectionHeader || statementType == StatementType.DependencyComment)
      {
        formattedStatement = formattedStatement.TrimStart();
      }
      // Name is the last affected object's name, or empty when there are none.
      m_FormattedStatements.Add(new FormattedStatement { Name = scriptChange.AffectedObjects.Count > 0 ? scriptChange.AffectedObjects[scriptChange.AffectedObjects.Count - 1].Name : string.Empty, Text = formattedStatement, Description = scriptChange.Statement.StatementType, ObjectType = scriptChange.Comparison?.ComparisonObjectType, Comparison = scriptChange.Comparison, SourceChange = scriptChange });
    }

    public List<FormattedStatement> FormattedStatements { get { return m_FormattedStatements; } }

    public void InsertHeader(string headerText)
    {
      // Inserting at position zero shifts every existing position by one, which changes what index
      // lists for ScriptText and ScriptStatements select.
      m_FormattedStatements.Insert(0, new FormattedStatement { Name = "Script Header", Text = headerText, Description = StatementType.SectionHeader });
    }

    public string ScriptText(List<int> includedStatements = null)
    {
      // A null or empty list selects every statement.
      includedStatements = includedStatements ?? new List<int>();
      StringBuilder sb = new StringBuilder();
      int index = 0;
      foreach (var formattedStatement in this.m_FormattedStatements)
      {
        if (includedStatements.Count == 0 || includedStatements.Contains(index))
        {
          // if a new section starts and we're not at the beginning of the script, don't start right away
          if (formattedStatement.Description == StatementType.SectionHeader && sb.Length > 0)
            sb.AppendLine();
          // For a header, a dependency comment and a statement, this gives the header, a blank
          // line, then the comment directly above the statement; the final Trim drops the trailing
          // blank line.
          sb.AppendLine(formattedStatement.Text);
          if (formattedStatement.Description != StatementType.DependencyComment)
            sb.AppendLine();    // skip lines between dependency comments and the statements they explain because we do not want them to be separated when individual statements are executed
        }
        index++;
      }
      return sb.ToString().Trim();
    }

    public List<string> ScriptStatements(List<int> includedStatements = null)
    {
      includedStatements = includedStatements ?? new List<int>();
      List<string> scriptStatements = new List<string>();
      int index = 0;
      foreach (var formattedStatement in this.m_FormattedStatements)
      {
        if (includedStatements.Count == 0 || includedStatements.Contains(index))
        {
          // No blank lines or trimming are added here.
          scriptStatements.Add(formattedStatement.Text);
        }
        index++;
      }
      return scriptStatements;
    }

    internal void AddText(Node statement, string formattedStatement)
    {
      // Only Text is set; the other properties keep their defaults.
      m_FormattedStatements.Add(new FormattedStatement { Text = formattedStatement });
    }
  }
}
