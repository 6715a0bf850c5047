namespace DraraVia.Presentation
{
  // A created scripts folder, as GET /api/scriptsfolder/{id} returns it.
  public class ScriptsFolderResult
  {
    public string Path { get; }

    public ScriptsFolderResult(string path)
    {
      Path = path;
    }
  }
}
