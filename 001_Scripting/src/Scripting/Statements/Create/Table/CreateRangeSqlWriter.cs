/*
 * Writes a CREATE TYPE ... AS RANGE statement as text, one clause per line. SUBTYPE is always
 * present, and each optional setting is added only when its value is non-empty.
 */
using System;
using System.Collections.Generic;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Create.Table
{
    public static class CreateRangeSqlWriter
    {
        public static string Write(IRange r, ScriptingOptions options) {
            var clauses = new List<string>{ $"SUBTYPE = {r.SubType}" };

            if( !string.IsNullOrEmpty(r.SubOpc) ) {
                clauses.Add($"SUBTYPE_OPCLASS = {r.SubOpc}");
            }

            if( !string.IsNullOrEmpty(r.Collation) ) {
                clauses.Add($"COLLATION = {r.Collation}");
            }

            if( !string.IsNullOrEmpty(r.Canonical) ) {
                clauses.Add($"CANONICAL = {r.Canonical}");
            }

            if( !string.IsNullOrEmpty(r.SubDiff) ) {
                clauses.Add($"SUBTYPE_DIFF = {r.SubDiff}");
            }

            var statement = new List<string>{ $"CREATE TYPE {NameUtils.GetName(r)} AS RANGE (" };

            // Every clause but the last ends with " ,", and the last ends with " );". Because
            // SUBTYPE is always in the list, the parenthesis always closes; with only SubType set,
            // the output is the header line plus "    SUBTYPE = x );".
            for( var i = 0; i < clauses.Count; i++ ) {
                statement.Add("    " + clauses[i] + (i < clauses.Count - 1 ? " ," : " );"));
            }

            return String.Join(Environment.NewLine, statement);
        }
    }
}
