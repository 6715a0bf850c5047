/*
 * Describes the same CREATE FUNCTION / PROCEDURE output as a tree of nodes rather than a flat
 * string. CreateFunctionStatement gives Statement<IFunction> an ordered list of clause builders,
 * and the order of that list is the order of the clauses. Each builder inspects the function and
 * returns its ClauseTypeNode, either filled or left empty when its clause does not apply. After
 * the terminator, the owner, grant and comment builders add follow-on statements. These reuse
 * FunctionNameBuilder and FunctionSignatureClause for the qualified name and the types-only
 * argument list. The cost and row defaults defined here are also read by CreateFunctionSqlWriter.
 */
using System.Linq;
using Scripting.ParseTree;
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
	public class CreateFunctionStatement : Statement<IFunction>
	{
		/// <summary>
		/// The FUNCTION and PROCEDURE keywords have opposite conditions on Procedure. A null
		/// options object is replaced separately for the owner and grant builders, so each receives
		/// its own default ScriptingOptions.
		/// </summary>
		public CreateFunctionStatement(ScriptingOptions scriptingOptions) : base(new ClauseBuilder<IFunction>[]
		{
			new KeywordBuilder<IFunction>(KeyWords.CREATE),
			new KeywordBuilder<IFunction>(KeyWords.FUNCTION, f => !f.Procedure),
			new KeywordBuilder<IFunction>(KeyWords.PROCEDURE, f => f.Procedure),
			new FunctionNameBuilder(),
			new FunctionArgumentsClause(),
			new ReturnTypeClause(),
			new DefinitionClause(),
			new LanguageClause(),
			new VolatilityClause(),
			new KeywordBuilder<IFunction>(KeyWords.LEAKPROOF, f => f.LeakProof),
			new KeywordBuilder<IFunction>(KeyWords.STRICT, f => f.Strict),
			new KeywordBuilder<IFunction>(KeyWords.SECURITY_DEFINER, f => f.SecurityDefiner),
			new KeywordBuilder<IFunction>(KeyWords.WINDOW, f => f.Window),
			new ParallelClause(),
			new CostClause(),
			new RowsClause(),
			new ConfigurationParametersClause(),
			new StatementTerminatorBuilder<IFunction>(),
			new AlterFunctionOwner(scriptingOptions ?? new ScriptingOptions()),
			new GrantFunctionPrivilegesBuilder(scriptingOptions ?? new ScriptingOptions()),
			new CommentOnFunctionBuilder()
		})
		{
		}
	}

	public class GrantFunctionPrivilegesBuilder : ClauseBuilder<IFunction>
	{
		public GrantFunctionPrivilegesBuilder(ScriptingOptions scriptingOptions) : base(NonTerminalType.FUNCTION_PRIVILEGES)
		{
			ScriptingOptions = scriptingOptions;
		}

		private ScriptingOptions ScriptingOptions { get; }

		protected override Node BuildClause(IFunction function)
		{
			// The empty clause node is still returned when privileges are ignored or when the list
			// is null or empty.
			if (true != ScriptingOptions.IgnorePrivileges && function.Privileges != null && function.Privileges.Count > 0)
			{
				// Each privilege entry becomes its own FUNCTION_PRIVILEGE child holding a complete
				// GRANT statement that ends in a semicolon.
				foreach (var acl in function.Privileges)
				{
					Node node = NodeFactory.CreateClause(NonTerminalType.FUNCTION_PRIVILEGE)
						.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.GRANT));
					// Commas go only between privilege names, so an entry with two privileges
					// yields name , name.
					for (int i = 0; i < acl.Privileges.Count; i++)
					{
						if (i > 0)
						{
							node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
						}

						node.AddChild(NodeFactory.CreateIdentifierNode(acl.Privileges[i].Name));
					}

					// The object keyword follows Procedure, and the name and signature come from
					// the same builders the owner and comment statements use.
					var name = new FunctionNameBuilder();
					var signature = new FunctionSignatureClause();
					node.AddChildren(
						NodeFactory.CreateKeywordNode(new[] {KeyWords.ON, function.Procedure ? KeyWords.PROCEDURE : KeyWords.FUNCTION}),
						name.Build(function),
						signature.Build(function),
						NodeFactory.CreateKeywordNode(KeyWords.TO),
						NodeFactory.CreateIdentifierNode(NameUtils.GetName(acl.Grantee)),
						NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON));

					ClauseTypeNode.AddChild(node);
				}
			}

			return ClauseTypeNode;
		}
	}

	public class ParallelClause : ClauseBuilder<IFunction>
	{
		public ParallelClause() : base(NonTerminalType.FUNCTION_PARALLEL)
		{
		}

		protected override Node BuildClause(IFunction function)
		{
			// UNSAFE writes nothing; SAFE writes PARALLEL SAFE, and every other value writes
			// PARALLEL RESTRICTED.
			if (function.ParallelMode != ParallelOption.UNSAFE)
			{
				return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(
					new[]
					{
						KeyWords.PARALLEL,
						function.ParallelMode == ParallelOption.SAFE ? KeyWords.SAFE : KeyWords.RESTRICTED
					}));
			}

			return ClauseTypeNode;
		}
	}

	public class AlterFunctionOwner : ClauseBuilder<IFunction>
	{
		public AlterFunctionOwner(ScriptingOptions scriptingOptions) : base(NonTerminalType.FUNCTION_OWNER)
		{
			ScriptingOptions = scriptingOptions;
		}

		private ScriptingOptions ScriptingOptions { get; }

		protected override Node BuildClause(IFunction function)
		{
			// With IgnoreOwner set, the clause stays empty and no ALTER statement is produced.
			if (ScriptingOptions.IgnoreOwner)
			{
				return ClauseTypeNode;
			}

			var name = new FunctionNameBuilder();
			var signature = new FunctionSignatureClause();
			// Produces ALTER FUNCTION or PROCEDURE, then the name, the types-only signature and
			// OWNER TO owner, ended by a terminator from its own StatementTerminatorBuilder.
			return ClauseTypeNode.AddChildren(
				NodeFactory.CreateKeywordNode(new[] {KeyWords.ALTER, function.Procedure ? KeyWords.PROCEDURE : KeyWords.FUNCTION}),
				name.Build(function),
				signature.Build(function),
				NodeFactory.CreateKeywordNode(new[] {KeyWords.OWNER, KeyWords.TO}),
				NodeFactory.CreateIdentifierNode(function.Owner),
				new StatementTerminatorBuilder<IFunction>().Build(function));
		}
	}

	public class ConfigurationParametersClause : ClauseBuilder<IFunction>
	{
		public ConfigurationParametersClause() : base(NonTerminalType.FUNCTION_CONFIGURATION_PARAMETERS)
		{
		}

		protected override Node BuildClause(IFunction function)
		{
			// A null parameter list counts as empty; each string becomes its own SET child holding
			// the text as a value expression.
			foreach (var param in function.ConfigurationParameters ?? Enumerable.Empty<string>())
			{
				ClauseTypeNode.AddChild(NodeFactory.CreateClause(NonTerminalType.FUNCTION_CONFIGURATION_PARAMETER).AddChildren(
					NodeFactory.CreateKeywordNode(KeyWords.SET),
					NodeFactory.CreateValueExpression(param)));
			}

			return ClauseTypeNode;
		}
	}

	public class CostClause : ClauseBuilder<IFunction>
	{
		/// <summary>
		/// Internal so CreateFunctionSqlWriter can apply the same defaults: 100 for most languages
		/// and 1 for "c" and "internal".
		/// </summary>
		internal const float DEFAULT_COST = 100.0f;
		internal const float DEFAULT_C_INTERNAL_COST = 1.0f;

		public CostClause() : base(NonTerminalType.FUNCTION_COST)
		{
		}

		protected override Node BuildClause(IFunction function)
		{
			// Example: language "internal" emits nothing with Cost 1 and emits COST 5 with Cost 5.
			// Language "sql" with Cost 100 emits nothing. The comparison is exact float equality.
			if (function.Cost != (function.Language == "c" || function.Language == "internal" ? DEFAULT_C_INTERNAL_COST : DEFAULT_COST))
			{
				return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.COST),
					NodeFactory.CreateNumberConstantNode(function.Cost));
			}

			return ClauseTypeNode;
		}
	}

	public class RowsClause : ClauseBuilder<IFunction>
	{
		internal const float DEFAULT_ROWS = 1000.0f;

		public RowsClause() : base(NonTerminalType.FUNCTION_ROWS)
		{
		}

		protected override Node BuildClause(IFunction function)
		{
			// ROWS applies only to set-returning functions; a SETOF function with Rows 1000 emits
			// nothing, and with Rows 20 it emits ROWS 20.
			if (function.ReturnsSet && function.Rows != DEFAULT_ROWS)
			{
				return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ROWS),
					NodeFactory.CreateNumberConstantNode(function.Rows));
			}

			return ClauseTypeNode;
		}
	}

	public class FunctionNameBuilder : ClauseBuilder<IFunction>
	{
		public FunctionNameBuilder() : base(NonTerminalType.IDENTIFIER)
		{
		}

		protected override Node BuildClause(IFunction function)
		{
			// Returns a new identifier node for the schema-qualified name instead of adding to
			// ClauseTypeNode.
			return NodeFactory.CreateIdentifierNode(NameUtils.GetName(new DatabaseObjectName
			{
				Name = function.BaseName,
				SchemaName = function.SchemaName
			}));
		}
	}

	public class CommentOnFunctionBuilder : ClauseBuilder<IFunction>
	{
		/// <summary>
		/// When true, a blank comment produces COMMENT ON ... IS NULL instead of no statement; the
		/// default false skips blank comments.
		/// </summary>
		private readonly bool m_NullWhenEmpty;

		public CommentOnFunctionBuilder(bool nullWhenEmpty = false) : base(NonTerminalType.COMMENT)
		{
			m_NullWhenEmpty = nullWhenEmpty;
		}

		protected override Node BuildClause(IFunction function)
		{
			if(!m_NullWhenEmpty && string.IsNullOrWhiteSpace(function.Comment))
			{
				return ClauseTypeNode;
			}

			// Quotes are doubled before the text becomes a string constant, so it's is stored as
			// it''s.
			var comment = string.IsNullOrWhiteSpace(function.Comment)
				? NodeFactory.CreateKeywordNode(KeyWords.NULL)
				: NodeFactory.CreateStringConstantNode(function.Comment.Replace("'", "''"));
			var name = new FunctionNameBuilder();
			var signature = new FunctionSignatureClause();
			return ClauseTypeNode.AddChildren(
				NodeFactory.CreateKeywordNode(new[]
				{
					KeyWords.COMMENT, KeyWords.ON, function.Procedure == false ? KeyWords.FUNCTION : KeyWords.PROCEDURE
				}),
				name.Build(function),
				signature.Build(function),
				NodeFactory.CreateKeywordNode(KeyWords.IS),
				comment,
				NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON));
		}
	}

	public class DefinitionClause : ClauseBuilder<IFunction>
	{
		public DefinitionClause() : base(NonTerminalType.FUNCTION_DEFINITION)
		{
		}

		protected override Node BuildClause(IFunction function)
		{
			// AS is added before either branch, whether a file and symbol pair or a dollar-quoted
			// body follows.
			ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.AS));
			// A non-blank ObjectFileName yields the file and link symbol as two string constants
			// separated by a comma, and Definition is then ignored.
			if (false == string.IsNullOrWhiteSpace(function.ObjectFileName))
			{
				return ClauseTypeNode.AddChildren(NodeFactory.CreateClause(NonTerminalType.FUNCTION_DEFINITION_DEFINITION).AddChildren(
					NodeFactory.CreateStringConstantNode(function.ObjectFileName),
					NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
					NodeFactory.CreateStringConstantNode(function.LinkSymbol)));
			}

			// The body sits between dollar-quote nodes tagged proc or func and is added as a
			// single terminal node.
			var dQuoteOpenBuilder = new SpecialCharacterBuilder<IFunction>(SpecialCharacterTypes.DOLLAR_QUOTE, NonTerminalType.FUNCTION_DOLLAR_OPEN_QUOTE,
				function.Procedure ? "proc": "func");
			var dQuoteCloseBuilder = new SpecialCharacterBuilder<IFunction>(SpecialCharacterTypes.DOLLAR_QUOTE, NonTerminalType.FUNCTION_DOLLAR_CLOSE_QUOTE,
				function.Procedure ? "proc": "func");
			return ClauseTypeNode.AddChildren(dQuoteOpenBuilder.Build(function),
				NodeFactory.CreateClause(NonTerminalType.FUNCTION_DEFINITION_DEFINITION).AddChild(NodeFactory.CreateTerminal(function.Definition))
				, dQuoteCloseBuilder.Build(function));
		}
	}

	public class VolatilityClause : ClauseBuilder<IFunction>
	{
		public VolatilityClause() : base(NonTerminalType.FUNCTION_VOLATILITY)
		{
		}

		protected override Node BuildClause(IFunction function)
		{
			// Volatile writes nothing; Immutable writes IMMUTABLE, and any other value writes
			// STABLE.
			if (function.FunctionVolatility != Volatility.Volatile)
			{
				return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(function.FunctionVolatility == Volatility.Immutable
					? KeyWords.IMMUTABLE
					: KeyWords.STABLE));
			}

			return ClauseTypeNode;
		}
	}

	public class LanguageClause : ClauseBuilder<IFunction>
	{
		public LanguageClause() : base(NonTerminalType.FUNCTION_LANGUAGE)
		{
		}

		protected override Node BuildClause(IFunction function)
		{
			// LANGUAGE is always emitted, with the language name as an identifier.
			return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.LANGUAGE),
				NodeFactory.CreateIdentifierNode(function.Language));
		}
	}

	public class ReturnTypeClause : ClauseBuilder<IFunction>
	{
		public ReturnTypeClause() : base(NonTerminalType.FUNCTION_RETURN_TYPE)
		{
		}

		protected override Node BuildClause(IFunction function)
		{
			// Procedures get an empty clause. For functions, TABLE-mode arguments take precedence
			// and become RETURNS TABLE ( name type, ... ), ignoring ReturnsSet and ReturnType.
			if (function.Procedure == false)
			{
				var definedReturnTypes = function.Arguments.Where(a => a.ArgumentMode == ArgMode.TABLE).ToList();
				if (definedReturnTypes.Count > 0)
				{
					ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(new []{KeyWords.RETURNS, KeyWords.TABLE}),
						NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS));
					// Each column adds its name and formatted type, with a comma before every
					// column after the first; two columns give ( a t1 , b t2 ).
					for (int i = 0; i < definedReturnTypes.Count; i++)
					{
						if (i > 0)
						{
							ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
						}

						var arg = definedReturnTypes[i];
						ClauseTypeNode.AddChild(NodeFactory.CreateIdentifierNode(NameUtils.GetName(arg.Name)));
						ClauseTypeNode.AddChild(NodeFactory.CreateIdentifierNode(NameUtils.GetDatatypeName(new DatabaseObjectName
						{
							Name = arg.ArgumentType,
							SchemaName = arg.SchemaName
						})));
					}

					ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));
				}
				else
				{
					ClauseTypeNode.AddChildren(
						NodeFactory.CreateKeywordNode(KeyWords.RETURNS));
					if (function.ReturnsSet)
					{
						ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.SETOF));
					}

					// Only the exact lowercase "trigger" becomes the TRIGGER keyword; any other
					// return type is formatted together with its schema.
					if ("trigger" == function.ReturnType)
					{
						ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.TRIGGER));
					}
					else
					{
						ClauseTypeNode.AddChild(NodeFactory.CreateIdentifierNode(NameUtils.GetDatatypeName(new DatabaseObjectName
						{
							Name = function.ReturnType,
							SchemaName = function.ReturnTypeSchema
						})));
					}
				}
			}

			return ClauseTypeNode;
		}
	}

	public class FunctionSignatureClause : ClauseBuilder<IFunction>
	{
		public FunctionSignatureClause() : base(NonTerminalType.FUNCTION_ARGUMENTS)
		{
		}

		protected override Node BuildClause(IFunction function)
		{
			// Parentheses are always written, so a function without input arguments yields an
			// empty pair. Only IN, INOUT and VARIADIC arguments are kept, with types only and no
			// names, modes or defaults.
			ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS));
			var args = function.Arguments.Where(a =>
				a.ArgumentMode == ArgMode.IN || a.ArgumentMode == ArgMode.INOUT || a.ArgumentMode == ArgMode.VARIADIC).ToList();
			for (int i = 0; i < args.Count; i++)
			{
				if (i > 0)
				{
					ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
				}

				var arg = args[i];
				string typeName = NameUtils.GetArgumentBaseTypeName(arg);
				ClauseTypeNode.AddChild(NodeFactory.CreateIdentifierNode(
					NameUtils.GetDatatypeName(new DatabaseObjectName{Name = typeName, SchemaName = arg.SchemaName})));

				// Array arguments get [ ] after the type, the same as Signature in
				// CreateFunctionSqlWriter.
				if (arg.IsArray)
				{
					ClauseTypeNode.AddChildren(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_SQUARE_BRACKETS),
						NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_SQUARE_BRACKETS));
				}
			}

			return ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));
		}

		private KeyWords GetArgModeKeyWord(ArgMode argMode)
		{
			if (argMode == ArgMode.INOUT)
			{
				return KeyWords.INOUT;
			}

			if (argMode == ArgMode.OUT)
			{
				return KeyWords.OUT;
			}

			if (argMode == ArgMode.VARIADIC)
			{
				return KeyWords.VARIADIC;
			}

			return KeyWords.IN;
		}
	}
}
