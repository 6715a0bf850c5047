/*
 * Defines four comparison outcomes as static instances, each pairing a number with a display name
 * through the Enumeration base class.
 */
using Utils;

namespace DataCompare
{
	public class DataDiffStatus : Enumeration<DataDiffStatus>
	{
		public static readonly DataDiffStatus Different = new DataDiffStatus(1, "Different");
		public static readonly DataDiffStatus Identical = new DataDiffStatus(2, "Identical");
		public static readonly DataDiffStatus OnlyInX = new DataDiffStatus(3, "Only in X");
		public static readonly DataDiffStatus OnlyInY = new DataDiffStatus(4, "Only in Y");
		public DataDiffStatus(int value, string displayName) : base(value, displayName) { }
	}
}
