/*
 * Writes CREATE SEQUENCE as text. Each option line is added only when its value differs from the
 * default checked by the sequence clause builders. The semicolon is then appended to the last line
 * written, and unless IgnoreOwner is set an ALTER SEQUENCE OWNER TO statement follows.
 */
using System;
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreateSequenceSqlWriter
{
	public static string Write(ISequence s, ScriptingOptions options)
	{
		options ??= new ScriptingOptions();
		var lines = new List<string> { $"CREATE SEQUENCE {s.GetName()}" };
		var dt = s.DataType != null ? s.DataType.GetDatatypeCommonName() : null;
		if (dt != null && dt != "bigint") lines.Add($"    AS {dt}");

		if (s.Increment != 1) lines.Add($"    INCREMENT {s.Increment}");

		// && binds tighter than ||, so MINVALUE is written for any increment of zero or less. For
		// a positive increment it is written only when the minimum is not 1.
		if (s.Increment > 0 && s.MinValue != 1 || s.Increment <= 0) lines.Add($"    MINVALUE {s.MinValue}");

		if (s.Increment < 0 && s.MaxValue != -1 || s.Increment >= 0) lines.Add($"    MAXVALUE {s.MaxValue}");

		if ((s.Increment >= 0 || s.Start != s.MaxValue) && (s.Increment <= 0 || s.Start != s.MinValue)) lines.Add($"    START {s.Start}");

		if (s.Cache != 1) lines.Add($"    CACHE {s.Cache}");

		if (s.Cycle) lines.Add("    CYCLE");
		lines[lines.Count - 1] += ";";
		if (options.IgnoreOwner == false)
		{
			lines.Add("");
			lines.Add($"ALTER SEQUENCE {s.GetName()} OWNER TO {s.Owner};");
		}

		return string.Join(Environment.NewLine, lines);
	}
}
