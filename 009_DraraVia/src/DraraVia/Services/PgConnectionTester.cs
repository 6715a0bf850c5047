/*
 * Checks whether a PostgreSQL server accepts the given connection details by opening one
 * connection, and reports success or the error message instead of throwing.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Npgsql;
using DraraVia.Models;

namespace DraraVia.Services
{
    /// <summary>
    /// On failure TestSuccessful stays false and ErrorMessage holds the exception message; on
    /// success ErrorMessage stays empty.
    /// </summary>
    public class TestConnectionResult
    {
        public bool TestSuccessful;
        public string ErrorMessage = string.Empty;
    }

    public class PgConnectionTester : IConnectionTester
    {
        public TestConnectionResult TestConnection(ConnectionDetails connectionDetails)
        {
            try
            {
                using (NpgsqlConnection con = new NpgsqlConnection(connectionDetails.ToConnectionString(null)))
                {
                    if (!string.IsNullOrWhiteSpace(connectionDetails.CertFile))
                    {
                        // When a certificate file is set, the driver is given a client certificate
                        // loaded from that file whenever it asks for one.
                        con.ProvideClientCertificatesCallback = certs =>
                        {
                            certs.Add(new X509Certificate2(connectionDetails.CertFile));
                        };
                    }

                    con.Open();

                    return new TestConnectionResult {
                        TestSuccessful = con.State == System.Data.ConnectionState.Open
                    };
                }
            }
            catch (Exception exc)
            {
                // The full exception goes to standard error, while the caller only gets its
                // Message.
                Console.Error.WriteLine($"[ERROR] {exc}");

                return new TestConnectionResult {
                    ErrorMessage = exc.Message
                };
            }
        }
    }
}
