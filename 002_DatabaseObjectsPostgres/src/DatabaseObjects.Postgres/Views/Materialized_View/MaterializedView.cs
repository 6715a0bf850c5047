/*
 * Materialized view model: a Relation plus its query text, whether it holds data, and referenced
 * objects.
 */
using System.Collections;
using System.Collections.Generic;

namespace DatabaseObjects.Postgres
{
    public class MaterializedView : Relation, IMaterializedView
    {
        public string Query { get; set; }
        public string RawQuery { get; set; }
        public bool WithData { get; set; }

        public IList<ViewReferencedObject> ReferencedObjects { get; set; }
    }
}
