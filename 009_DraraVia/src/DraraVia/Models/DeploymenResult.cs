/*
 * Carries a deployment's outcome, error text, target database name and SQL.
 */
namespace DraraVia.Models;

public struct DeploymentResult
{
    public DeploymentStatus DeploymentStatus;
    public string ErrorMessage;
    public string DatabaseName;
    public string Sql;
}
