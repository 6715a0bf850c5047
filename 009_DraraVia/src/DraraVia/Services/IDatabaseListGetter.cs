/*
 * Declares listing a server's databases and getting object counts keyed by name for a connection.
 */
using System.Collections.Generic;
using DraraVia.Models;

namespace DraraVia.Services;

public interface IDatabaseListGetter
{
    public DatabaseListGetterResult GetDatabaseList(ConnectionDetails connectionDetails);

    public Dictionary<string, long> GetDatabaseObjectCounts(ConnectionDetails connectionDetails);
}
