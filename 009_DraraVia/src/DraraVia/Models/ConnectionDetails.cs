/*
 * A saved PostgreSQL server connection that can turn itself into an Npgsql connection string.
 */
using System.ComponentModel.DataAnnotations;
using Npgsql;

namespace DraraVia.Models;

public class ConnectionDetails
{
	public int Id { get; set; }
	public string Name { get; set; }
	[Required]
	public string Host { get; set; }
	public string Port { get; set; }
	public string Username { get; set; }
	public string Password { get; set; }
	public string Database { get; set; }
	public string CertFile { get; set; }

	/// <summary>
	/// A null or empty databaseName falls back to Database. Port is set only when it parses, so
	/// "5433" gives 5433, while "" or "abc" leaves Npgsql's default. CertFile is not written.
	/// </summary>
	public string ToConnectionString(string databaseName = null)
	{
		var builder = new NpgsqlConnectionStringBuilder
		{
			Host = Host,
			Username = Username,
			Password = Password,
			Database = string.IsNullOrEmpty(databaseName) ? Database : databaseName
		};
		if (int.TryParse(Port, out int port))
			builder.Port = port;
		return builder.ConnectionString;
	}
}
