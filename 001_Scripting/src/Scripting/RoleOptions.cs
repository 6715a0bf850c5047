/*
 * An empty options type, used as the scripting options when writing roles.
 */
namespace Scripting
{
    public class RoleOptions
    {
    }
}
