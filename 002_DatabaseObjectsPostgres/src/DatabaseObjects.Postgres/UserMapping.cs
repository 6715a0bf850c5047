/*
 * User mapping model and factory. The factory names each mapping "user@server" and renders its
 * options as one string.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;

namespace DatabaseObjects.Postgres
{
  public class UserMapping : DatabaseObjectName, IUserMapping
  {
    public string UserName { get; set; }

    public string ServerName { get; set; }

    public string Options { get; set; }
  }

  public static class UserMappingFactory
  {
    public static IUserMapping Create(PgUserMapping userMapping)
    {
      IEnumerable<string> options = userMapping.UmOptions?.Select(s =>
      {
        // Splits only at the first '=', so the value may itself contain '='. For example,
        // "user=bob" becomes "user 'bob'". The entries are joined with ", ", and null options give
        // an empty string.
        var kvp = s.Split(new[] { '=' }, 2);
        return kvp[0] + " '" + kvp[1] + "'";
      });

      options = options ?? new string[] { };


      return new UserMapping
      {
        Oid = userMapping.UmId.Value,
        Name = userMapping.UseName + "@" + userMapping.SrvName,
        UserName = userMapping.UseName,
        ServerName = userMapping.SrvName,
        Options = string.Join(", ", options)
      };
    }
  }
}
