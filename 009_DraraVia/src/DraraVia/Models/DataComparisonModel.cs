/*
 * The outcome for one compared object of a data comparison. It holds the object's names and
 * schemas, counts of identical, different and one-sided rows, flags, the duration, and the
 * comparison itself serialized as JSON.
 */
using Newtonsoft.Json;

namespace DraraVia.Models;

public class DataComparisonModel
{
	/// <summary>
	/// This is the same object as ComparisonModel.SerializationSettings, so a change to either one
	/// changes both.
	/// </summary>
	public static JsonSerializerSettings SerializationSettings = ComparisonModel.SerializationSettings;

	public int Id { get; set; }
	public int DataComparisonResultId { get; set; }
	public string Name { get; set; }
	public string XSchema { get; set; }
	public string YSchema { get; set; }
	public string DifferenceObjectType { get; set; }
	public uint? X { get; set; }
	public uint? Y { get; set; }
	public string Status { get; set; }
	public int Identical { get; set; }
	public int Different { get; set; }
	public int OnlyInX { get; set; }
	public int OnlyInY { get; set; }
	public bool DiffLimitExceeded { get; set; }
	public bool StatsPopulated { get; set; }
	public long Duration { get; set; }
	// The column really has this spelling.
	public string SerliazedDataComparison { get; set; }
}
