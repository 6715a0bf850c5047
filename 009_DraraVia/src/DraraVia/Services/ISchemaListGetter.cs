/*
 * Declares listing the schemas in one database on a connection.
 */
using DraraVia.Models;

namespace DraraVia.Services;

public interface ISchemaListGetter
{
    public SchemaListGetterResult GetSchemaList(ConnectionDetails connectionDetails, string databaseName);
}
