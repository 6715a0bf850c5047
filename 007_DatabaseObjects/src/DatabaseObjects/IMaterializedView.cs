/*
 * Describes a materialized view as a relation with query and raw query text, a with-data flag and
 * a list of referenced objects.
 */
using System.Collections.Generic;
namespace DatabaseObjects {
    public interface IMaterializedView : INameable, IRelation {
        string Query { get; set; }
        string RawQuery { get; set; }
        bool WithData { get; set; }
        IList<ViewReferencedObject> ReferencedObjects { get; set; }
    }
}
