/*
 * Trigger model filled by the trigger factories. Events holds one name entry per firing event, and
 * empty strings mark an absent transition table or WHEN condition.
 */
using System.Collections.Generic;
using Catalogs;

namespace DatabaseObjects.Postgres
{
  public class Trigger : ITrigger
  {
    public TriggerWhen When { get; set; }

    public List<ITriggerEvent> Events { get; set; }

    public TriggerForEach ForEach { get; set; }

    public string FunctionName { get; set; }

    public string Name { get; set; }

    public uint Oid { get; set; }

    public string RelationName { get; set; }

    public string SchemaName { get; set; }

    public string Comment { get; set; }

    public bool Enabled { get; set; }

    public string FunctionSchema { get; set; }

    public string ActionCondition { get; set; }

    /// <summary>
    /// Empty when the trigger declares no transition table for new rows; the same holds for old
    /// rows below.
    /// </summary>
    public string ReferencingNewTable { get; set; }

    public string ReferencingOldTable { get; set; }
  }
}
