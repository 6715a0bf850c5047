namespace WebApplication1.Stdio;

/// <summary>
/// Marks a handler with the verb and path template it answered in an earlier version of the
/// dispatcher. Nothing reads it: the routes are the ones RegisterRoutes adds.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class StdioRouteAttribute : Attribute
{
    public StdioRouteAttribute(string verb, string template)
    {
        Verb = verb;
        Template = template;
    }

    public string Verb { get; }
    public string Template { get; }
}
