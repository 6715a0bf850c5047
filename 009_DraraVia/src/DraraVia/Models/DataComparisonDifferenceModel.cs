/*
 * One difference found by a data comparison, kept as JSON with the same settings instance that
 * ComparisonModel uses.
 */
using Newtonsoft.Json;

namespace DraraVia.Models;

public class DataComparisonDifferenceModel
{
	public static JsonSerializerSettings SerializationSettings = ComparisonModel.SerializationSettings;

	public int Id { get; set; }
	public int DataComparisonModelId { get; set; }
	public string Status { get; set; }
	public string SerializedComparison { get; set; }
}
