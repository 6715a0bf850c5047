/*
 * One pair of schema names that string comparison treats as equivalent, in either direction.
 */
using Comparison.Comparers;


namespace Comparison.Comparers;

public class SchemaPair
{
    public string XSchema { get; set; }
    public string YSchema { get; set; }
}
