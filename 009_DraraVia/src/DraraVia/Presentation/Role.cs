namespace DraraVia.Presentation
{
  // A role of a snapshot's cluster.
  public class Role
  {
    public string Name { get; set; }
    /// <summary>
    /// Numeric id kept next to the role name.
    /// </summary>
    public int Id { get; set; }
  }
}
