/*
 * Lists the outcomes a deployment can end with: success, failure or cancellation.
 */
namespace DraraVia.Models;

public enum DeploymentStatus
{
    Success,
    Fail,
    Cancelled
}
