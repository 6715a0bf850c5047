/*
 * Writes CREATE SCHEMA with its AUTHORIZATION line, then one GRANT per privilege entry and a
 * COMMENT ON SCHEMA. A blank line goes before each of the later two sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreateSchemaSqlWriter
{
	public static string Write(ISchema s, ScriptingOptions options)
	{
		options ??= new ScriptingOptions();
		var lines = new List<string>
		{
			$"CREATE SCHEMA {s.GetName()}"
			, $"    AUTHORIZATION {s.Owner.GetName()};"
		};
		// When IgnorePrivileges is set, all grants are dropped, and a null privilege list counts
		// as empty; in both cases the GRANT section is skipped.
		var privileges = options.IgnorePrivileges ? [] : s.Privileges ?? [];
		if (privileges.Count > 0)
		{
			lines.Add("");

			foreach (var acl in privileges)
				lines.Add($"GRANT {string.Join(" , ", acl.Privileges.Select(p => p.Name))} ON SCHEMA {s.GetName()} TO {acl.Grantee.GetName()} ;");
		}

		if (!string.IsNullOrWhiteSpace(s.Comment))
		{
			lines.Add("");
			// Single quotes are doubled, so a comment it's is written as 'it''s'.
			lines.Add($"COMMENT ON SCHEMA {s.GetName()} IS '{s.Comment.Replace("'", "''")}' ;");
		}

		return string.Join(Environment.NewLine, lines);
	}
}
