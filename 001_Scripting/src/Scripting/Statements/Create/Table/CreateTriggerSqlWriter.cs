/*
 * Renders a trigger as a CREATE TRIGGER script from an ITrigger, one clause per indented line.
 * When the trigger is disabled it appends ALTER TABLE ... DISABLE TRIGGER. It builds text directly
 * from the same trigger fields that CreateTriggerStatement turns into clause nodes.
 */
using DatabaseObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scripting.Statements.Create.Table
{
    public static class CreateTriggerSqlWriter
    {
        public static string Write(ITrigger t)
        {
            
            
            // Any value other than BEFORE or AFTER is written as INSTEAD OF.
            string when = t.When == TriggerWhen.BEFORE
                ? "BEFORE"
                : (t.When == TriggerWhen.AFTER
                    ? "AFTER"
                    : "INSTEAD OF");

            // Event names are written as stored and joined with OR, so INSERT and UPDATE give
            // INSERT OR UPDATE.
            string events = String.Join(" OR ", t.Events.Select(e => e.Name));

            List<string> lines = new List<string>
            {
                "CREATE TRIGGER " + NameUtils.GetName(t.Name),
                "    " + when + " " + events + " ON "
                     + NameUtils.GetName(t.SchemaName) + "."
                     + NameUtils.GetName(t.RelationName)
            };

            //Referencing new|old Table As
            bool isNewReferenced = !String.IsNullOrWhiteSpace(t.ReferencingNewTable);
            bool isOldReferenced = !String.IsNullOrWhiteSpace(t.ReferencingOldTable);

            if ( isNewReferenced || isOldReferenced )
            {
                string referencingLine = "    REFERENCING";
                
                // When both are set, NEW TABLE AS comes before OLD TABLE AS on the one REFERENCING
                // line.
                if (isNewReferenced)
                {
                    referencingLine += " NEW TABLE AS " + t.ReferencingNewTable;
                }

                if (isOldReferenced)
                {
                    referencingLine += " OLD TABLE AS " + t.ReferencingOldTable;
                }

                lines.Add( referencingLine );
            }

            // Any ForEach other than STATEMENT yields FOR EACH ROW; statement-level triggers get
            // no FOR EACH line.
            if (t.ForEach != TriggerForEach.STATEMENT)
            {
                lines.Add("    FOR EACH ROW");
            }

            if (!string.IsNullOrWhiteSpace(t.ActionCondition))
            {
                lines.Add("    WHEN " + t.ActionCondition);
            }
            
            lines.Add("    EXECUTE PROCEDURE " 
                      +  NameUtils.GetName(t.FunctionSchema, t.FunctionName) + " ( )");
            // The semicolon goes on the EXECUTE PROCEDURE line, which is always the last line of
            // the CREATE statement.
            lines[lines.Count - 1] += ";";

            string trigSql = String.Join(Environment.NewLine, lines);

            // A disabled trigger gets a second statement after a blank line; it names the table
            // with the two-argument NameUtils.GetName rather than the dot-joined form used in the
            // ON line.
            if ( ! t.Enabled )
            {
                trigSql += Environment.NewLine 
                    +  Environment.NewLine + "ALTER TABLE " 
                    + NameUtils.GetName( t.SchemaName, t.RelationName)
                    + " DISABLE TRIGGER " 
                    + NameUtils.GetName(t) + ";";

            }

            return trigSql;
        }

    }
}
