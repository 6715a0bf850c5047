/*
 * MCP tool list_environments returns every configured environment with its host and database name
 * parsed from the URI. When the Uri constructor throws, "unknown" is returned in place of the host
 * or database.
 */
using System.ComponentModel;
using ModelContextProtocol.Server;
using GalteVel.Infrastructure;

namespace GalteVel.Mcp.Tools;

[McpServerToolType]
public class ListEnvironmentsTool
{
	private readonly EnvironmentManager envManager;

	public ListEnvironmentsTool(EnvironmentManager envManager)
	{
		this.envManager = envManager;
	}

	[McpServerTool(Name = "list_environments")]
	[Description("List all configured PostgreSQL database environments.")]
	public object ListEnvironments()
	{
	    return new
	    {
	        environments = this.envManager.GetAllEnvironments()
	            .Select(e => new
	            {
	                name = e.Name,
	                host = TryExtractHost(e.Uri),
	                database = TryExtractDatabase(e.Uri),
	                readonly_ = e.ReadOnly,
	                description = e.Description
	            })
	            .ToList()
	    };
	}

	private static string TryExtractHost(string uri)
	{
	    try
	    {
	        var uriObj = new Uri(uri);
	        return uriObj.Host;
	    }
	    catch
	    {
	        return "unknown";
	    }
	}

	private static string TryExtractDatabase(string uri)
	{
	    try
	    {
	        var uriObj = new Uri(uri);
	        return uriObj.AbsolutePath.TrimStart('/');
	    }
	    catch
	    {
	        return "unknown";
	    }
	}
}
