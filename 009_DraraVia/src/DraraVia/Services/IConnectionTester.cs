/*
 * Declares testing a database connection and returning the result.
 */
using DraraVia.Models;

namespace DraraVia.Services;

public interface IConnectionTester
{
    public TestConnectionResult TestConnection(ConnectionDetails connectionDetails);
}
