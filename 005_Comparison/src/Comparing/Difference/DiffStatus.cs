/*
 * Defines, as fixed instances numbered 1 to 4, the four outcomes a pair or a property can have;
 * Comparison uses null to mean not yet computed.
 */
using Utils;

namespace Comparison;

public class DiffStatus : Enumeration<DiffStatus>
{
    public DiffStatus(int value, string displayName) : base(value, displayName)
    {
    }

    public static readonly DiffStatus Different = new(1, "Different");
    public static readonly DiffStatus Identical = new(2, "Identical");
    public static readonly DiffStatus OnlyInX = new(3, "Only in X");
    public static readonly DiffStatus OnlyInY = new(4, "Only in Y");
}
