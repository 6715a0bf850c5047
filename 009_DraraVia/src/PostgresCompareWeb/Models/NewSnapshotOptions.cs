/*
 * Input for taking a snapshot: a required connection id and an optional name and schema.
 */
using System.ComponentModel.DataAnnotations;

namespace DraraVia.Models;

public class NewSnapshotOptions
{
	[Required]
	public int ConnectionDetailsId { get; set; }

	public string? Name { get; set; }
	public string? Schema { get; set; }
}
