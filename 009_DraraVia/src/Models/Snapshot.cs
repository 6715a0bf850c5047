/*
 * Describes a captured database catalog tied to a connection and a comparison result. The catalog
 * travels as JSON text through SerializedCatalog, while the live Catalog and SchemaSource are left
 * out of mapping. Reading SerializedCatalog serializes the current Catalog, and assigning it
 * rebuilds Catalog.
 */
using Catalogs;
using Comparison.Comparers;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace DraraVia.Models
{
    public class Snapshot
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ConnectionDetailsId { get; set; }
        public ConnectionDetails ConnectionDetails { get; set; }
        public string DatabaseName { get; set; }
        public DateTime CreatedAt { get; set; }
        public bool Active { get; set; }
        public int ComparisonResultId {  get; set; }
        public ComparisonResult ComparisonResult { get; set; }

        [NotMapped]
        public PgCatalog Catalog { get; set; }

        [NotMapped]
        [JsonIgnore]
        public ISchemaSource SchemaSource { get; set; }

        [JsonIgnore]
        public string SerializedCatalog
        {
            get
            {
                // A null Catalog serializes to the text "null".
                return JsonConvert.SerializeObject(Catalog);
            }
            set
            {
                // A null or empty value leaves the existing Catalog untouched instead of resetting
                // it.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                var catalog = JsonConvert.DeserializeObject<PgCatalog>(value);
                // The JSON text "null" deserializes to null, so it falls back to an empty catalog.
                Catalog = catalog ?? new PgCatalog();
            }
        }
    }
}
