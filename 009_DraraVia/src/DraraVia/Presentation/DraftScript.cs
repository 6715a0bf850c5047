using Scripting.Formatting;

namespace DraraVia.Presentation
{
  // A change script drafted from a comparison: its id (for /api/scripts/text and /api/deployments), its
  // statements by index (the indexes chosen as IncludedChanges), its whole text and where it comes from.
  public class DraftScript
  {
    public int DraftId { get; }
    public List<DraftStatement> Statements { get; }
    public string ScriptText { get; }
    public ScriptMetadata Metadata { get; }

    public DraftScript(FormattedScript formattedScript, int id, ScriptMetadata metadata)
    {
      DraftId = id;
      Metadata = metadata;
      ScriptText = formattedScript.ScriptText();
      Statements = formattedScript.FormattedStatements
        .Select((s, i) => new DraftStatement
        {
          Index = i,
          Name = s.Name,
          Schema = s.Schema,
          ObjectType = s.ObjectType?.DisplayName,
          StatementType = s.Description?.DisplayName,
          Text = s.Text,
        })
        .ToList();
    }
  }

  public class DraftStatement
  {
    public int Index { get; set; }
    public string Name { get; set; }
    public string Schema { get; set; }
    public string ObjectType { get; set; }
    public string StatementType { get; set; }
    public string Text { get; set; }
  }
}
