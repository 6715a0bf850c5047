/*
 * Holds one aggregate as names rather than identifiers: each referenced object is a name paired
 * with its schema, plus an owner name, with no logic.
 */
using System.Data.Common;

namespace Catalogs
{
    public struct PgAggregate
    {
        public string AggName { get; set; }
        public string AggSchema { get; set; }
        public string SFuncName { get; set; }
        public string SFuncSchema { get; set; }
        public string STypeName { get; set; }
        public string STypeSchema { get; set; }
        public string ArgTypeName { get; set; }
        public string ArgTypeSchema { get; set; }
        public string Owner { get; set; }
    }
}
