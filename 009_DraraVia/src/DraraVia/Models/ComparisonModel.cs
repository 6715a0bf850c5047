/*
 * One difference of a schema comparison, stored as a row with its comparison object serialized to
 * JSON.
 */
using Newtonsoft.Json;

namespace DraraVia.Models;

public class ComparisonModel
{
	/// <summary>
	/// Auto adds $type where the runtime type differs from the declared one, and All writes
	/// $id/$ref, so polymorphic graphs with shared or cyclic references round-trip. The data models
	/// reuse this same instance.
	/// </summary>
	public static JsonSerializerSettings SerializationSettings = new JsonSerializerSettings
	{
		TypeNameHandling = TypeNameHandling.Auto,
		PreserveReferencesHandling = PreserveReferencesHandling.All,
		NullValueHandling = NullValueHandling.Ignore,
		DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate
	};

	public int Id { get; set; }
	public int ComparisonResultId { get; set; }
	public ComparisonResult ComparisonResult { get; set; }
	public string SerializedComparison { get; set; }
	public string Status { get; set; }
	public string Name { get; set; }
	public string XSchema { get; set; }
	public string YSchema { get; set; }
	public string DifferenceObjectType { get; set; }
	public uint? X { get; set; }
	public uint? Y { get; set; }
}
