/*
 * Wraps each PgSetting's name and value into a ConfigurationParameter, in input order, and gathers
 * them into one ConfigurationParameters object. That object has the fixed name "Configuration
 * Parameters", an empty schema and an empty comment. Oid stays 0 on the container and on every
 * parameter, and the parameters carry no schema or comment.
 */
using Catalogs;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;

namespace DatabaseObjects.Postgres
{
   internal class ConfigurationParameters
       : IConfigurationParameters
   {
      public List<IConfigurationParameter> Parameters { get; set; }

      public string Name { get; set; }
      public string SchemaName { get; set; }
      public uint Oid { get; set; } = 0;
      public string Comment { get; set; }
   }

   internal class ConfigurationParameter
      : IConfigurationParameter
   {
      public string Value { get; set; }
      public string Name { get; set; }
      public string SchemaName { get; set; }
      public uint Oid { get; set; } = 0;
      public string Comment { get; set; }
   }

   public class SettingFactory
   {
      public static IConfigurationParameters CreateSetting(IEnumerable<Catalogs.PgSetting> pgSettings)
      {
         List<IConfigurationParameter> configurationParameters = pgSettings.Select(pgSetting => new ConfigurationParameter()
         {
            Name = pgSetting.Name,
            Value = pgSetting.Setting

         }).ToList<IConfigurationParameter>();

         return new ConfigurationParameters()
         {
            Parameters = configurationParameters,
            Name = "Configuration Parameters",
            SchemaName = string.Empty,
            Comment = string.Empty,
         };
      }
   }
}
