/*
 * Builds a PostgreSQL-style CREATE CAST statement from an ICast, one clause per line, joined with
 * the platform newline.
 */
using System;
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreateCastSqlWriter
{
	public static string Write(ICast c)
	{
		var lines = new List<String>();
		lines.Add($"CREATE CAST ( {c.SourceType} AS {c.TargetType} )");
		// An empty WithFunction overrides a Function method type, so it yields WITHOUT FUNCTION;
		// only InOut escapes that check.
		var withFunctionType = c.WithFunction == string.Empty && c.CastMethodType != CastMethod.InOut ? "WITHOUT FUNCTION"
			: c.CastMethodType == CastMethod.Function ? $"WITH FUNCTION {c.WithFunction}" : "WITH INOUT";
		lines.Add($"    {withFunctionType}");
		// Explicit casts get no AS clause.
		if (c.CastContextType != CastContext.Explicit)
		{
			var castContext = c.CastContextType == CastContext.Assignment ? "ASSIGNMENT" : "IMPLICIT";
			lines.Add($"    AS {castContext}");
		}

		// The semicolon goes on whichever clause came last.
		lines[lines.Count - 1] += ";";

		return String.Join(Environment.NewLine, lines);
	}
}
