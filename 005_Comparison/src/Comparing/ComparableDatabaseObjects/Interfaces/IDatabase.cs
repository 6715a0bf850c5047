/*
 * Extends the base database contract with a settable list of ObjectAcl privileges.
 */
using System.Collections.Generic;

namespace Comparing.ComparableDatabaseObjects.Interfaces;

public interface IDatabase:DatabaseObjects.IDatabase
{
    public List<DatabaseObjects.ObjectAcl> Privileges { get; set; }

}
