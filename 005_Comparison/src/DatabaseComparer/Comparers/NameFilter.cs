using System;
using System.Text.Json.Serialization;

namespace Comparison.Comparers
{
    /// <summary>
    /// A regex filter per context, matched against object names ignoring case.
    /// </summary>
    public class NameFilter
    {
        [JsonPropertyName("pattern")]
        public string Pattern { get; set; }  // regex against Name (case-insens)

        [JsonPropertyName("include")]
        public bool Include { get; set; }     // true = keep only, false = exclude
    }
}
