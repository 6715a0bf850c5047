/*
 * Holds boolean switches for scripting. The builders here read IgnoreOwner, IgnoreTablespace and
 * IgnorePrivileges, and every switch is false unless set.
 */
namespace Scripting.Statements.Create.Table
{
   public class ScriptingOptions
   {

      public bool IgnoreOwner { get; set; }

      public bool IgnoreTablespace { get; set; }

      public bool IgnorePartitions { get; set; }

      public bool IgnorePrivileges { get; set; }

      public bool OrderColumnsByName { get; set; }

      public bool IncludeProgressLogging { get; set; }

   }

}
