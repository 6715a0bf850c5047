/*
 * Writes ALTER TABLE scripts for constraint changes as plain strings. Most writers collect DROP
 * CONSTRAINT and ADD CONSTRAINT clauses, drops first, and hand them to MultiClauseAlter.Write,
 * which frames them as one statement. The deferrability and rename writers build a single-line
 * statement themselves. Constraint column lists are formatted by MultiClauseAlter.Cols.
 */
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table;
using Utils;

namespace Scripting.Statements.Alter.Table;

/// <summary>
/// Delta writers for table-constraint deltas: primary key, unique, check and foreign key deltas are each
/// DROP CONSTRAINT + ADD CONSTRAINT sequences inside a single ALTER TABLE.
/// </summary>
internal static class MultiClauseAlter
{
    /// <summary>
    /// Joins alter clauses as one ALTER TABLE, comma-separated, with a trailing semicolon on the last.
    /// </summary>
    public static string Write(string schema, string name, IList<string> clauses)
    {
        // No clauses means no statement: the caller gets null, not an empty ALTER TABLE.
        if (clauses == null || clauses.Count == 0)
        {
            return null;
        }
        var lines = new List<string> { "ALTER TABLE " + NameUtils.GetName(schema, name) };
        for (var i = 0; i < clauses.Count; i++)
        {
            // Each clause goes on its own indented line. Every line but the last ends in a comma
            // and the last ends in a semicolon, so two clauses give a header line, "    DROP
            // CONSTRAINT a," and "    ADD CONSTRAINT b ...;".
            lines.Add("    " + clauses[i] + (i < clauses.Count - 1 ? "," : ";"));
        }
        return string.Join(System.Environment.NewLine, lines);
    }

    public static string Cols(IEnumerable<IColumnName> cols)
    {
        // Each column name is quoted through NameUtils.GetName and joined with comma-space, in the
        // order the constraint lists them.
        return string.Join(", ", cols.Select(c => NameUtils.GetName(c.Name)));
    }
}

public static class AlterPrimaryKeyConstraintSqlWriter
{
    public static string Write(string schema, string name, IPrimaryKeyConstraint oldPk, IPrimaryKeyConstraint newPk)
    {
        // There are always exactly two clauses: the old key is dropped by its old name before the
        // new key is added in the same statement.
        var clauses = new List<string>
        {
            "DROP CONSTRAINT " + NameUtils.GetName(oldPk.Name),
            "ADD CONSTRAINT " + NameUtils.GetName(newPk.Name) + " PRIMARY KEY ( " + MultiClauseAlter.Cols(newPk.Columns) + " )"
        };
        return MultiClauseAlter.Write(schema, name, clauses);
    }
}

public static class AlterUniqueConstraintSqlWriter
{
    public static string Write(string schema, string name, IList<IUniqueConstraint> drop, IList<IUniqueConstraint> add, ScriptingOptions options)
    {
        // A null options object falls back to defaults. The drop and add lists themselves must not
        // be null, since foreach over them would throw.
        options ??= new ScriptingOptions();
        var clauses = new List<string>();
        foreach (var c in drop)
        {
            clauses.Add("DROP CONSTRAINT " + NameUtils.GetName(c.Name));
        }
        foreach (var c in add)
        {
            var clause = "ADD CONSTRAINT " + NameUtils.GetName(c.Name) + " UNIQUE ( " + MultiClauseAlter.Cols(c.Columns) + " )";
            // The tablespace clause is added only when tablespaces are not ignored and the
            // constraint names one. Its value is written as given, without NameUtils quoting.
            if (!options.IgnoreTablespace && !string.IsNullOrWhiteSpace(c.IndexTablespace))
            {
                clause += " USING INDEX TABLESPACE " + c.IndexTablespace;
            }
            clauses.Add(clause);
        }
        return MultiClauseAlter.Write(schema, name, clauses);
    }
}

public static class AlterCheckConstraintSqlWriter
{
    public static string Write(string schema, string name, IList<ICheckConstraint> drop, IList<ICheckConstraint> add)
    {
        var clauses = new List<string>();
        foreach (var c in drop)
        {
            clauses.Add("DROP CONSTRAINT " + NameUtils.GetName(c.Name));
        }
        foreach (var c in add)
        {
            // The check expression is copied verbatim between the parentheses.
            clauses.Add("ADD CONSTRAINT " + NameUtils.GetName(c.Name) + " CHECK ( " + c.Expression + " )");
        }
        return MultiClauseAlter.Write(schema, name, clauses);
    }
}

public static class AlterFkDeleteActionSqlWriter
{
    public static string Write(string schema, string name, IList<IForeignKeyConstraint> drop, IList<IForeignKeyConstraint> add)
    {
        var clauses = new List<string>();
        foreach (var c in drop)
        {
            clauses.Add("DROP CONSTRAINT " + NameUtils.GetName(c.Name));
        }
        foreach (var c in add)
        {
            // The foreign-key body comes from AddForeignKeySqlWriter.Clause and only gets an ADD
            // prefix here.
            clauses.Add("ADD " + AddForeignKeySqlWriter.Clause(c));
        }
        return MultiClauseAlter.Write(schema, name, clauses);
    }
}

/// <summary>
/// ALTER CONSTRAINT ... DEFERRABLE / NOT DEFERRABLE and INITIALLY DEFERRED / INITIALLY IMMEDIATE.
/// </summary>
public static class AlterFkDeferrabilitySqlWriter
{
    public static string Write(string schema, string name, IForeignKeyConstraint fk, bool deferrableDifferent, bool initiallyDeferredDifferent)
    {
        var sql = "ALTER TABLE " + NameUtils.GetName(schema, name) + " ALTER CONSTRAINT " + NameUtils.GetName(fk.Name);
        // Each flag adds its keyword only when that property differs. With both flags false, the
        // result is just the ALTER CONSTRAINT head and a semicolon.
        if (deferrableDifferent)
        {
            sql += fk.Deferrable ? " DEFERRABLE" : " NOT DEFERRABLE";
        }
        if (initiallyDeferredDifferent)
        {
            sql += fk.InitiallyDeferred ? " INITIALLY DEFERRED" : " INITIALLY IMMEDIATE";
        }
        return sql + ";";
    }
}

public static class RenamePrimaryKeySqlWriter
{
    public static string Write(string schema, string name, string oldName, string newName)
    {
        return "ALTER TABLE " + NameUtils.GetName(schema, name)
            + " RENAME CONSTRAINT " + NameUtils.GetName(oldName) + " TO " + NameUtils.GetName(newName) + ";";
    }
}
