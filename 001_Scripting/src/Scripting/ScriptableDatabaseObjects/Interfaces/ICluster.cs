/*
 * Describes a cluster as a named object that holds its databases, roles and tablespaces, plus the
 * database currently in use.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    public interface ICluster:INameable
    {
        IList<IDatabase> Databases { get; }
        IList<IRole> Roles { get;  }
        IList<ITableSpace> TableSpaces { get;  }
        IDatabase CurrentDatabase { get; }
    }
}
