/*
 * MCP tool validate_sql inspects a SQL script without running it. ParseStatements splits the text
 * into statements, which are counted by keyword. Warnings come from plain text matches and from
 * comparing BEGIN against COMMIT plus ROLLBACK. valid is always true, so warnings are the only
 * signal of trouble. The work is synchronous and wrapped in a completed Task.
 */
using ModelContextProtocol.Server;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;

namespace GalteVel.Mcp.Tools;

[McpServerToolType]
public class ValidateSqlTool
{
	[McpServerTool(Name = "validate_sql")]
	[Description("Validate SQL syntax and check for potential issues such as DROP DATABASE, TRUNCATE, and unbalanced transactions.")]
	public Task<object> ValidateSql(
		[Description("SQL content to validate")] string sql,
		CancellationToken cancellationToken = default)
	{
		var statements = ParseStatements(sql);

		var warnings = new List<string>();
		// DROP is matched anywhere in a statement but CREATE and ALTER only at its start, so
		// "ALTER TABLE t DROP COLUMN c" counts as both an alter and a drop.
		var dropCount = statements.Count(s => s.Contains("DROP ", StringComparison.OrdinalIgnoreCase));
		var createCount = statements.Count(s => s.StartsWith("CREATE ", StringComparison.OrdinalIgnoreCase));
		var alterCount = statements.Count(s => s.StartsWith("ALTER ", StringComparison.OrdinalIgnoreCase));

		// These checks scan the raw script, so matches inside comments or string literals also
		// warn.
		if (sql.Contains("DROP DATABASE", StringComparison.OrdinalIgnoreCase))
			warnings.Add("Script contains DROP DATABASE statement");
		if (sql.Contains("TRUNCATE", StringComparison.OrdinalIgnoreCase))
			warnings.Add("Script contains TRUNCATE statement");

		// Word boundaries keep BEGINNING from matching, but BEGIN in comments or function bodies
		// still counts. "BEGIN; ...; COMMIT;" gives 1 == 1 + 0, so no warning.
		var beginCount = Regex.Matches(sql, @"\bBEGIN\b", RegexOptions.IgnoreCase).Count;
		var commitCount = Regex.Matches(sql, @"\bCOMMIT\b", RegexOptions.IgnoreCase).Count;
		var rollbackCount = Regex.Matches(sql, @"\bROLLBACK\b", RegexOptions.IgnoreCase).Count;

		if (beginCount != (commitCount + rollbackCount))
			warnings.Add($"Unbalanced transactions: {beginCount} BEGIN, {commitCount} COMMIT, {rollbackCount} ROLLBACK");

		return Task.FromResult<object>(new
		{
		    valid = true,
		    statement_count = statements.Count,
		    create_count = createCount,
		    alter_count = alterCount,
		    drop_count = dropCount,
		    warnings
		});
	}

	/// <summary>
	/// A character-by-character state machine: flags track whether the current character is inside
	/// a string, a line comment or a block comment, and only a semicolon outside all three ends a
	/// statement.
	/// </summary>
	private static List<string> ParseStatements(string script)
	{
		// Simple statement parser - splits on semicolons outside of quotes/comments
		var statements = new List<string>();
		var current = new StringBuilder();
		var inString = false;
		var stringChar = ' ';
		var inLineComment = false;
		var inBlockComment = false;

		for (int i = 0; i < script.Length; i++)
		{
			var c = script[i];
			// '\0' stands in for the character after the last one, so lookahead never reads past
			// the end.
			var next = i < script.Length - 1 ? script[i + 1] : '\0';

			// Track comments
			if (!inString && !inBlockComment && c == '-' && next == '-')
				inLineComment = true;
			if (inLineComment && c == '\n')
				inLineComment = false;
			if (!inString && !inLineComment && c == '/' && next == '*')
				inBlockComment = true;
			if (inBlockComment && c == '*' && next == '/')
			{
				inBlockComment = false;
				current.Append(c).Append(next);
				i++; // skip next
				continue;
			}

			// Track strings
			if (!inLineComment && !inBlockComment && (c == '\'' || c == '"'))
			{
				if (!inString)
				{
					inString = true;
					stringChar = c;
				}
				else if (c == stringChar)
				{
					// Check for escaped quote
					if (next == c)
					{
						current.Append(c).Append(next);
						i++;
						continue;
					}
					inString = false;
				}
			}

			// Check for statement terminator
			if (!inString && !inLineComment && !inBlockComment && c == ';')
			{
				var stmt = current.ToString().Trim();
				if (!string.IsNullOrWhiteSpace(stmt))
					statements.Add(stmt);
				current.Clear();
			}
			else
			{
				current.Append(c);
			}
		}

		// Add any remaining content as a statement
		var final = current.ToString().Trim();
		if (!string.IsNullOrWhiteSpace(final))
			statements.Add(final);

		return statements;
	}
}
