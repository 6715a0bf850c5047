namespace DraraVia.Presentation
{
  // One row of a comparison's list of differences (ComparisonPresentation).
  public class Difference
  {
    public string Name { get; set; }
    public string Schema { get; set; }
    public string DifferenceObjectType { get; set; }
    public string Status { get; set; }
    /// <summary>
    /// X and Y are nullable, so a row can have no value on a side.
    /// </summary>
    public uint? X { get; set; }
    public uint? Y { get; set; }
  }
}
