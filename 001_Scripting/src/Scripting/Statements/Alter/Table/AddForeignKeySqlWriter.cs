/*
 * Writes foreign key constraints as one ALTER TABLE statement with an ADD line per key. Clause
 * builds each CONSTRAINT ... FOREIGN KEY ... REFERENCES ... text, then appends the match type and
 * the delete and update actions only when they map to text, so unmapped values leave those parts
 * out. Null or empty lists yield null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;
using MatchType = DatabaseObjects.MatchType;

namespace Scripting.Statements.Alter.Table;

public static class AddForeignKeySqlWriter
{
    /// <summary>
    /// Takes schema, name and foreign key list straight from the table model.
    /// </summary>
    public static string? Write(ITable table) =>
        Write(table.SchemaName, table.Name, table.ForeignKeyConstraints);

    public static string? Write(string schema, string name, IList<IForeignKeyConstraint>? fks)
    {
        if (fks is null || fks.Count == 0) return null;
        var clauses = new List<string>
        {
            "ALTER TABLE " + NameUtils.GetName(schema, name)
        };
        // Every line but the last ends in a comma; the last ends the statement with a semicolon.
        for (var i = 0; i < fks.Count; ++i)
            clauses.Add("    ADD " + Clause(fks[i]) + (i < fks.Count - 1 ? "," : ";"));
        return string.Join(Environment.NewLine, clauses);
    }

    public static string Clause(IForeignKeyConstraint fk)
    {
        var result = "CONSTRAINT " + fk.Name.GetName() + " FOREIGN KEY ( " + Cols(fk.Columns) + " ) REFERENCES " +
                     NameUtils.GetName(fk.ReferencedTableSchema, fk.ReferencedTable) + " ( " +
                     Cols(fk.ReferencedColumns) + " )";
        // Optional parts are appended in fixed order: match type, then ON DELETE, then ON UPDATE.
        var matchTypeText = Match(fk.MatchType);
        if (matchTypeText is not null) result += " " + matchTypeText;
        var onDelete = Action(fk.OnDelete);
        if (onDelete is not null) result += " ON DELETE " + onDelete;
        var onUpdate = Action(fk.OnUpdate);
        if (onUpdate is not null) result += " ON UPDATE " + onUpdate;
        return result;
    }

    internal static string Cols(IEnumerable<IColumnName> cols) =>
        string.Join(", ", cols.Select(c => c.Name.GetName()));

    /// <summary>
    /// Only Full and Partial produce text; any other match type adds nothing to the clause.
    /// </summary>
    private static string? Match(MatchType m) => m switch
    {
        MatchType.Full => "MATCH FULL",
        MatchType.Partial => "MATCH PARTIAL",
        _ => null
    };

    /// <summary>
    /// Only these four actions are written; any other value drops the ON DELETE or ON UPDATE part
    /// entirely.
    /// </summary>
    private static string? Action(ReferencedColumnChangeActionType a) => a switch
    {
        ReferencedColumnChangeActionType.Cascade => "CASCADE",
        ReferencedColumnChangeActionType.Restrict => "RESTRICT",
        ReferencedColumnChangeActionType.SetNull => "SET NULL",
        ReferencedColumnChangeActionType.SetDefault => "SET DEFAULT",
        _ => null
    };
}
