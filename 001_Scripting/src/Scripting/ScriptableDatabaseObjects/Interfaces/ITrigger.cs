using DatabaseObjects;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    /// <summary>
    /// Links a named trigger to its relation and its function, and carries a system flag.
    /// </summary>
    public interface ITrigger:INameable
    {
        IRelation Relation { get;  }
        IFunction Function { get;  }
        bool IsSystem { get;  }
    }
}
