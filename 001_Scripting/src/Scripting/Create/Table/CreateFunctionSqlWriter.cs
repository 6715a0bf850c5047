/*
 * Renders a function or procedure definition straight to SQL text with a StringBuilder. Write
 * first emits the CREATE statement and then, as options and data allow, an ALTER ... OWNER TO, one
 * GRANT per privilege entry and a COMMENT ON. ArgList, ReturnType and Definition build parts of
 * the CREATE header. Signature builds the types-only argument list that every follow-on statement
 * reuses. Default COST and ROWS values are detected with the constants on CostClause and
 * RowsClause, so this writer and the node builders agree on what counts as a default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table
{
	/// <summary>
	/// Writes CREATE FUNCTION / PROCEDURE statements (plus the optional
	/// owner / privilege-grant / comment statements) by assembling plain
	/// strings.
	/// </summary>
	public static class CreateFunctionSqlWriter
	{
		private static readonly string NL = Environment.NewLine;

		public static string Write(IFunction f, ScriptingOptions options)
		{
			// Null options are replaced with a fresh ScriptingOptions, so the IgnoreOwner and
			// IgnorePrivileges checks below never dereference null.
			options = options ?? new ScriptingOptions();

			string name = NameUtils.GetName(new DatabaseObjectName
			{
				Name = f.BaseName,
				SchemaName = f.SchemaName
			});

			string objType = f.Procedure ? "PROCEDURE " : "FUNCTION ";

			StringBuilder sb = new StringBuilder();

			sb.Append("CREATE ").Append(objType).Append(name).Append(" ")
				.Append(ArgList(f));

			// ReturnType gives procedures an empty string, so the separating space is added only
			// when there is clause text.
			var ret = ReturnType(f);
			if (ret.Length > 0)
			{
				sb.Append(" ").Append(ret);
			}

			sb.Append(" AS ").Append(Definition(f));

			sb.Append(NL).Append("LANGUAGE ").Append(f.Language);

			// Volatile, and any value other than Immutable or Stable, writes no volatility
			// keyword.
			if (f.FunctionVolatility == Volatility.Immutable)
			{
				sb.Append(NL).Append("IMMUTABLE");
			}
			else if (f.FunctionVolatility == Volatility.Stable)
			{
				sb.Append(NL).Append("STABLE");
			}

			if (f.LeakProof)
			{
				sb.Append(NL).Append("LEAKPROOF");
			}

			if (f.Strict)
			{
				sb.Append(NL).Append("STRICT");
			}

			if (f.SecurityDefiner)
			{
				sb.Append(NL).Append("SECURITY DEFINER");
			}

			if (f.Window)
			{
				sb.Append(NL).Append("WINDOW");
			}

			// Only SAFE and RESTRICTED are written; any other mode adds nothing.
			if (f.ParallelMode == ParallelOption.SAFE)
			{
				sb.Append(NL).Append("PARALLEL SAFE");
			}
			else if (f.ParallelMode == ParallelOption.RESTRICTED)
			{
				sb.Append(NL).Append("PARALLEL RESTRICTED");
			}

			// The default cost depends on the language: 1 for "c" or "internal", otherwise 100. A
			// plpgsql function with Cost 1 therefore gets COST 1, while a c function with Cost 1
			// gets no COST line. The comparison is exact float equality.
			float defCost = (f.Language == "c" || f.Language == "internal") ? CostClause.DEFAULT_C_INTERNAL_COST : CostClause.DEFAULT_COST;
			if (f.Cost != defCost)
			{
				sb.Append(NL).Append("COST ").Append(Num(f.Cost));
			}

			// ROWS is written only for set-returning functions and is skipped at the default of
			// 1000; Rows 50 on a SETOF function writes ROWS 50.
			if (f.ReturnsSet && f.Rows != RowsClause.DEFAULT_ROWS)
			{
				sb.Append(NL).Append("ROWS ").Append(Num(f.Rows));
			}

			// A null parameter list is treated as empty; each entry is appended verbatim after
			// SET.
			foreach (var config in f.ConfigurationParameters ?? Enumerable.Empty<string>())
			{
				sb.Append(NL).Append("SET ").Append(config);
			}

			// The CREATE statement ends here; anything after it is a separate statement preceded
			// by a blank line.
			sb.Append(";");

			// Computed once and shared by the owner, grant and comment statements, so all three
			// use the same argument-type list.
			var signature = Signature(f);

			if (!options.IgnoreOwner)
			{
				sb.Append(NL).Append(NL).Append("ALTER ").Append(objType).Append(name).Append(" ")
					.Append(signature).Append(" ").Append("OWNER TO ")
					.Append(f.Owner).Append(";");
			}

			// A null or empty privilege list writes nothing. Otherwise one GRANT line per entry
			// follows a single blank line, with that entry's privilege names joined by " , ".
			if (!options.IgnorePrivileges && f.Privileges != null && f.Privileges.Count > 0)
			{
				sb.Append(NL);
				foreach (var acl in f.Privileges)
				{
					sb.Append(NL).Append("GRANT ")
						.Append(string.Join(" , ", acl.Privileges.Select(p => p.Name)))
						.Append(" ON ").Append(objType).Append(name).Append(" ")
						.Append(signature).Append(" TO ")
						.Append(NameUtils.GetName(acl.Grantee)).Append(" ;");
				}
			}

			// Single quotes are doubled so the comment stays one string literal: it's is written
			// as 'it''s'.
			if (!string.IsNullOrWhiteSpace(f.Comment))
			{
				sb.Append(NL).Append(NL).Append("COMMENT ON ").Append(objType).Append(name).Append(" ")
					.Append(signature).Append(" IS '")
					.Append(f.Comment.Replace("'", "''")).Append("' ;");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Invariant culture keeps the decimal separator a dot whatever the current culture, so 0.5
		/// is written as 0.5 rather than 0,5.
		/// </summary>
		private static string Num(float v)
		{
			return v.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A non-blank ObjectFileName yields the 'file', 'symbol' pair and ignores Definition.
		/// Otherwise the body is wrapped in $proc$ or $func$ dollar quotes, which leaves single
		/// quotes in the body as they are.
		/// </summary>
		private static string Definition(IFunction f)
		{
			if (!string.IsNullOrWhiteSpace(f.ObjectFileName))
			{
				return "'" + f.ObjectFileName + "', '" + f.LinkSymbol + "'";
			}

			string tag = f.Procedure ? "$proc$" : "$func$";
			return tag + " " + f.Definition + " " + tag;
		}

		/// <summary>
		/// The "RETURNS" clause: TABLE (cols) when there are TABLE
		/// columns, TRIGGER for trigger functions, otherwise [SETOF] type.
		/// </summary>
		private static string ReturnType(IFunction f)
		{
			// Procedures have no RETURNS clause; Write relies on the empty string to skip it.
			if (f.Procedure)
			{
				return "";
			}

			// TABLE-mode arguments become the result columns and take precedence over ReturnType
			// and ReturnsSet.
			var outCols = f.Arguments.Where(a => a.ArgumentMode == ArgMode.TABLE).ToList();
			if (outCols.Count > 0)
			{
				var colList = outCols.Select(a =>
					NameUtils.GetName(a.Name) + " " + NameUtils.GetDatatypeName(
						new DatabaseObjectName
						{
							Name = a.ArgumentType,
							SchemaName = a.SchemaName
						}));
				return "RETURNS TABLE ( " + string.Join(", ", colList) + " )";
			}

			var ret = "RETURNS";
			if (f.ReturnsSet)
			{
				ret += " SETOF";
			}

			// Only an exact, case-sensitive "trigger" writes the TRIGGER keyword instead of a
			// formatted type name.
			if (f.ReturnType == "trigger")
			{
				ret += " TRIGGER";
			}
			else
			{
				ret += " " + NameUtils.GetDatatypeName(new DatabaseObjectName
				{
					Name = f.ReturnType,
					SchemaName = f.ReturnTypeSchema
				});
			}

			return ret;
		}

		/// <summary>
		/// Full argument list: ( [mode] [name] type [ ] [DEFAULT] , ... )
		/// </summary>
		private static string ArgList(IFunction f)
		{
			// TABLE arguments are excluded here because ReturnType writes them as result columns.
			var args = f.Arguments.Where(a => a.ArgumentMode != ArgMode.TABLE).ToList();
			var parts = new List<string>();
			foreach (var a in args)
			{
				var elements = new List<string>();
				// IN is never written. OUT, INOUT and VARIADIC put their keyword first.
				if (a.ArgumentMode != ArgMode.IN)
				{
					elements.Add(ModeKeyword(a.ArgumentMode));
				}

				if (!string.IsNullOrWhiteSpace(a.Name))
				{
					elements.Add(NameUtils.GetName(a.Name));
				}

				elements.Add(NameUtils.GetDatatypeName(new DatabaseObjectName
				{
					Name = TypeName(a),
					SchemaName = a.SchemaName
				}));

				// Example: an OUT argument named total with IsArray set and Default 0 becomes OUT
				// total, then its formatted type, then [ ] and DEFAULT 0.
				string part = string.Join(" ", elements);

				if (a.IsArray)
				{
					part += " [ ]";
				}

				if (!string.IsNullOrWhiteSpace(a.Default))
				{
					part += " DEFAULT " + a.Default;
				}

				parts.Add(part);
			}

			return Paren(parts);
		}

		private static string Paren(List<string> parts)
		{
			// No items give "( )"; otherwise the items are joined with commas inside padded
			// parentheses, as in "( a, b )".
			return parts.Count == 0 ? "( )" : "( " + string.Join(", ", parts) + " )";
		}

		/// <summary>
		/// The identity-only signature used after the name (IN / INOUT /
		/// VARIADIC arguments, types only).
		/// </summary>
		private static string Signature(IFunction f)
		{
			// Keeps only IN, INOUT and VARIADIC arguments and writes their types alone, with no
			// names, modes or defaults; OUT and TABLE arguments are dropped.
			var args = f.Arguments.Where(a =>
				a.ArgumentMode == ArgMode.IN || a.ArgumentMode == ArgMode.INOUT
				|| a.ArgumentMode == ArgMode.VARIADIC);

			var parts = new List<string>();
			foreach (var a in args)
			{
				var typ = NameUtils.GetDatatypeName(new DatabaseObjectName
				{
					Name = TypeName(a),
					SchemaName = a.SchemaName
				});

				if (a.IsArray)
				{
					typ += " [ ]";
				}

				parts.Add(typ);
			}

			return Paren(parts.ToList());
		}

		private static string TypeName(IFunctionArgument arg)
		{
			return NameUtils.GetArgumentBaseTypeName(arg);
		}

		private static string ModeKeyword(ArgMode mode)
		{
			// Any mode not listed maps to "IN", but ArgList calls this only for modes other than
			// IN.
			switch (mode)
			{
				case ArgMode.VARIADIC:
					return "VARIADIC";
				case ArgMode.OUT:
					return "OUT";
				case ArgMode.INOUT:
					return "INOUT";
				default:
					return "IN";
			}
		}
	}
}
