/*
 * Converts a trigger row from the V2 catalog into a Trigger. Row or statement level, timing and
 * the event list are all decoded from TgType bits. The name, relation, function and condition
 * strings are copied, and null transition tables and conditions become empty strings.
 */
using System.Collections.Generic;
using Catalogs.V2;

namespace DatabaseObjects.Postgres
{
  public class TriggerMaker
  {
    public ITrigger CreateTrigger(PgTrigger pgTrigger)
    {
      ITrigger trigger = new Trigger
      {
        Name = pgTrigger.TgName,
        Oid = pgTrigger.Oid.Value,
        Events = new List<ITriggerEvent>(),
        Enabled = pgTrigger.TgEnabled != "D",
        ReferencingNewTable = pgTrigger.TgNewTable ?? string.Empty,
        ReferencingOldTable = pgTrigger.TgOldTable ?? string.Empty
      };

      SetRelationName(trigger, pgTrigger);
      SetFunctionName(trigger, pgTrigger);
      SetTriggerWhen(trigger, pgTrigger);
      SetTriggerForEach(trigger, pgTrigger);
      SetTriggerEvents(trigger, pgTrigger);

      trigger.ActionCondition = pgTrigger.TgQual ?? string.Empty;

      return trigger;
    }

    private void SetTriggerEvents(ITrigger trigger, PgTrigger pgTrigger)
    {
      // Each of bits 4, 8, 16 and 32 adds its own event, so one trigger can list several. For
      // example, TgType 20 (4+16) adds INSERT then UPDATE.
      if ((pgTrigger.TgType & 4) == 4)
      {
        trigger.Events.Add(new DatabaseObjectName
        {
          Name = "INSERT"
        });
      }

      if ((pgTrigger.TgType & 8) == 8)
      {
        trigger.Events.Add(new DatabaseObjectName
        {
          Name = "DELETE"
        });
      }

      if ((pgTrigger.TgType & 16) == 16)
      {
        trigger.Events.Add(new DatabaseObjectName
        {
          Name = "UPDATE"
        });
      }

      if ((pgTrigger.TgType & 32) == 32)
      {
        trigger.Events.Add(new DatabaseObjectName
        {
          Name = "TRUNCATE"
        });
      }
    }

    private void SetTriggerForEach(ITrigger trigger, PgTrigger pgTrigger)
    {
      // Bit 1 set gives FOR EACH ROW; clear gives FOR EACH STATEMENT.
      if ((pgTrigger.TgType & 1) == 1)
      {
        trigger.ForEach = TriggerForEach.ROW;
      }
      else
      {
        trigger.ForEach = TriggerForEach.STATEMENT;
      }
    }

    private void SetTriggerWhen(ITrigger trigger, PgTrigger pgTrigger)
    {
      // Mask 66 keeps bits 2 and 64. For example, TgType 65 (64+1) leaves 64 and gives INSTEAD,
      // while TgType 5 leaves 0 and gives AFTER.
      int number = (pgTrigger.TgType & 66);

      if (number == (1 << 1))
      {
        trigger.When = TriggerWhen.BEFORE;
      }
      else if (number == (1 << 6))
      {
        trigger.When = TriggerWhen.INSTEAD;
      }
      else
      {
        trigger.When = TriggerWhen.AFTER;
      }
    }

    private void SetFunctionName(ITrigger trigger, PgTrigger pgTrigger)
    {
      trigger.FunctionName = pgTrigger.FunctionName;
      trigger.FunctionSchema = pgTrigger.FunctionNspName;
    }

    private void SetRelationName(ITrigger trigger, PgTrigger pgTrigger)
    {
      trigger.RelationName = pgTrigger.RelationName;
      trigger.SchemaName = pgTrigger.RelationNspName;
    }

  }
}
