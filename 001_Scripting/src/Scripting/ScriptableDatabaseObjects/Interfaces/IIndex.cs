/*
 * Describes an index as a relation on one table, with its access method and flags for unique,
 * immediate, exclusion, primary and clustered.
 */
using DatabaseObjects;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    public interface IIndex : IRelation, INameable
    {
        bool IsUnique { get; }
        IAccessMethod AccessMethod { get; }
        bool IsImmediate { get;  }
        bool IsExclusion { get;  }
        bool IsPrimary { get;  }
        bool IsClustered { get;  }
        ITable Table { get; }

    }
}
