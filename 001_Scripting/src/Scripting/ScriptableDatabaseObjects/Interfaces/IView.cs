/*
 * Describes a view as a relation together with the text of its query.
 */
using DatabaseObjects;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    public interface IView : IRelation, INameable
    {
        string Query { get; }
    }
}
