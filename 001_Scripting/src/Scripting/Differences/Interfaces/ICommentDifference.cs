/*
 * Adds the object's kind, as a KeyWords value, to a named object.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public interface ICommentDifference: INameable
    {
        KeyWords ObjectType { get; }
    }
}
