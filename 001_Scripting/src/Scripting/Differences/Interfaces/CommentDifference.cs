/*
 * Records a comment on a named object, with the object's kind as a KeyWords value, its schema and
 * its oid.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class CommentDifference : ICommentDifference,INameable
    {
        public KeyWords ObjectType { get; set; }
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
    }
}
