/*
 * Bundles one request's regex path match, query object, optional JSON body and service scope, with
 * helpers that read named path groups, query strings and the body.
 */
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraraVia.Dto;
using DraraVia.Models;
using DraraVia.Services;

namespace WebApplication1.Stdio;

public record DispatchContext(Match PathMatch, JObject Query, JToken? RawBody, IServiceProvider Scope)
{
    /// <summary>
    /// Throws if the named group's text is not a valid integer.
    /// </summary>
    public int PathInt(string name) => int.Parse(PathMatch.Groups[name].Value);
    public string PathStr(string name) => PathMatch.Groups[name].Value;
    public string? Q(string name) => Query[name]?.Value<string>();
    /// <summary>
    /// A missing body yields default for T instead of throwing.
    /// </summary>
    public T? Body<T>() => RawBody is null ? default : RawBody.ToObject<T>();
    public JObject? BodyObj() => RawBody as JObject;
}

public partial class StdioDispatcher
{
    
}
