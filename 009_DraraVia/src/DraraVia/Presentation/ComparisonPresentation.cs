/*
 * Turns a list of comparisons into flat Difference rows for display, then sorts them by status,
 * schema, object type and name.
 */
#region Includes

using Comparison;
using Comparison.Comparers.Cluster;

#endregion


namespace DraraVia.Presentation
{
  public class ComparisonPresentation
  {
    public List<Difference> Differences { get; set; }

    private List<Comparison.Comparison> FullComparison { get; }

    public ComparisonPresentation(List<Comparison.Comparison> comparison)
    {
      FullComparison = comparison;
      Differences = [];
      // Build runs once here, so Differences is filled and sorted as soon as the object exists.
      Build();
    }

    private void Build()
    {
      foreach (var comparison in FullComparison)
      {
        // A null schema becomes an empty string, and X or Y stays null when that side's object is
        // absent.
        var difference = new Difference
        {
          Name = comparison.Name,
          Schema = comparison.SchemaName ?? string.Empty,
          DifferenceObjectType = comparison.ComparisonObjectType.DisplayName,
          Status = comparison.Status().DisplayName,
          X = comparison.XObject?.Oid,
          Y = comparison.YObject?.Oid,
        };

        Differences.Add(difference);
      }

      // Status is lowercased before ranking, and any unmatched status gets rank 3 and sorts last.
      Differences = Differences
        .OrderBy(d => d.Status.ToLower() switch
        {
          "different" => 0,
          "only in x" => 1,
          "only in y" => 2,
          _ => 3
        })
        .ThenBy(d => d.Schema)
        .ThenBy(d => d.DifferenceObjectType)
        .ThenBy(d => d.Name)
        .ToList();
    }
  }
}
