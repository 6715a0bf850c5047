/*
 * Builds the parse tree for CREATE ROLE name WITH, followed by role attribute clauses, the
 * terminator, a GRANT of the role to its members and a COMMENT ON ROLE. The flag clauses return
 * the bare clause node when the flag holds its default; otherwise they return the single attribute
 * keyword node, so only non-default flags appear. The params constructor accepts any builder list,
 * and the parameterless one supplies the standard order.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class CreateRoleStatement : Statement<IRole>
{
	public CreateRoleStatement(params ClauseBuilder<IRole>[] clauseBuilders) : base(clauseBuilders)
	{
	}

	/// <summary>
	/// After WITH, the attribute builders run in the order SUPERUSER, CREATEDB, CREATEROLE,
	/// NOINHERIT, LOGIN, REPLICATION, BYPASSRLS, CONNECTION LIMIT, PASSWORD, VALID UNTIL. Members
	/// and comment come after the terminator, so they form separate statements.
	/// </summary>
	public CreateRoleStatement() : this(
		new KeywordBuilder<IRole>(KeyWords.CREATE)
		, new KeywordBuilder<IRole>(KeyWords.ROLE)
		, new NameableIdentifierBuilder<IRole>()
		, new KeywordBuilder<IRole>(KeyWords.WITH)
		, new SuperUserClause()
		, new CreateDatabaseClause()
		, new CreateRoleClause()
		, new InheritClause()
		, new LoginClause()
		, new ReplicationClause()
		, new ByPassRlsClause()
		, new ConnectionLimitClause()
		, new PasswordClause()
		, new ValidUntilClause()
		, new StatementTerminatorBuilder<IRole>()
		, new RoleMembersBuilder()
		, new CommentOnObjectBuilder<IRole>(c => KeyWords.ROLE)
	)
	{
	}
}

public class ByPassRlsClause : ClauseBuilder<IRole>
{
	public ByPassRlsClause() : base(NonTerminalType.ROLE_BYPASS_RLS)
	{
	}

	protected override Node BuildClause(IRole role) =>
		// ByPassRls is false by default
		role.ByPassesRowLevelSecurity == false ? ClauseTypeNode : NodeFactory.CreateKeywordNode(KeyWords.BYPASSRLS);
}

public class ReplicationClause : ClauseBuilder<IRole>
{
	public ReplicationClause() : base(NonTerminalType.ROLE_REPLICATION)
	{
	}

	protected override Node BuildClause(IRole role) =>
		// replication is false by default
		role.IsReplicationRole == false ? ClauseTypeNode : NodeFactory.CreateKeywordNode(KeyWords.REPLICATION);
}

public class InheritClause : ClauseBuilder<IRole>
{
	public InheritClause() : base(NonTerminalType.ROLE_INHERIT)
	{
	}

	protected override Node BuildClause(IRole role) =>
		// Inheritance is true by default
		role.Inherit ? ClauseTypeNode : NodeFactory.CreateKeywordNode(KeyWords.NOINHERIT);
}

public class CreateRoleClause : ClauseBuilder<IRole>
{
	public CreateRoleClause() : base(NonTerminalType.ROLE_CREATE_ROLE)
	{
	}

	protected override Node BuildClause(IRole role) =>
		// Create user is false by default
		role.CanCreateRole == false ? ClauseTypeNode : NodeFactory.CreateKeywordNode(KeyWords.CREATEROLE);
}

public class LoginClause : ClauseBuilder<IRole>
{
	public LoginClause() : base(NonTerminalType.ROLE_LOGIN)
	{
	}

	protected override Node BuildClause(IRole role) =>
		// Login is false by default
		role.CanLogin == false ? ClauseTypeNode : NodeFactory.CreateKeywordNode(KeyWords.LOGIN);
}

public class CreateDatabaseClause : ClauseBuilder<IRole>
{
	public CreateDatabaseClause() : base(NonTerminalType.ROLE_CREATE_DATABASE)
	{
	}

	protected override Node BuildClause(IRole role) =>
		// Create DB is false by default
		role.CanCreateDb == false ? ClauseTypeNode : NodeFactory.CreateKeywordNode(KeyWords.CREATEDB);
}

public class SuperUserClause : ClauseBuilder<IRole>
{
	public SuperUserClause() : base(NonTerminalType.ROLE_SUPER_USER)
	{
	}

	protected override Node BuildClause(IRole role) =>
		// Superuser is false by default
		role.IsSuperUser == false ? ClauseTypeNode : NodeFactory.CreateKeywordNode(KeyWords.SUPERUSER);
}

public class RoleMembersBuilder : ClauseBuilder<IRole>
{
	public RoleMembersBuilder() : base(NonTerminalType.ROLE_MEMBERS)
	{
	}

	/// <summary>
	/// Members come after the statement terminator, so this clause adds its own semicolon. With
	/// members a and b, role r yields GRANT r TO a , b ; with a comma before every member except
	/// the first. A null or empty Members list leaves the clause node bare.
	/// </summary>
	protected override Node BuildClause(IRole role)
	{
		if (role.Members != null && role.Members.Count > 0)
		{
			ClauseTypeNode.AddChildren(
				NodeFactory.CreateKeywordNode(KeyWords.GRANT)
				, NodeFactory.CreateIdentifierNode(role.Name.GetName())
				, NodeFactory.CreateKeywordNode(KeyWords.TO));
			for (var i = 0; i < role.Members.Count; i++)
			{
				if (i > 0)
					ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
				ClauseTypeNode.AddChild(NodeFactory.CreateIdentifierNode(role.Members[i].Name));
			}

			ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON));
		}

		return ClauseTypeNode;
	}
}

public class ValidUntilClause : ClauseBuilder<IRole>
{
	public ValidUntilClause() : base(NonTerminalType.ROLE_VALID_UNTIL)
	{
	}

	/// <summary>
	/// A null or empty ValidUntil writes nothing. Any other text goes in unchanged as a string
	/// constant after VALID UNTIL.
	/// </summary>
	protected override Node BuildClause(IRole role) =>
		!string.IsNullOrEmpty(role.ValidUntil)
			? ClauseTypeNode.AddChildren(
				NodeFactory.CreateKeywordNode(KeyWords.VALID, KeyWords.UNTIL)
				, NodeFactory.CreateStringConstantNode(role.ValidUntil)
			)
			: ClauseTypeNode;
}

public class PasswordClause : ClauseBuilder<IRole>
{
	public PasswordClause() : base(NonTerminalType.ROLE_PASSWORD)
	{
	}

	protected override Node BuildClause(IRole role) =>
		!string.IsNullOrEmpty(role.Password)
			? ClauseTypeNode
			: NodeFactory.CreateKeywordNode(KeyWords.PASSWORD, KeyWords.NULL)
			;
}

public class ConnectionLimitClause : ClauseBuilder<IRole>
{
	public ConnectionLimitClause() : base(NonTerminalType.ROLE_CONNECTION_LIMIT)
	{
	}

	/// <summary>
	/// A limit of 5 gives CONNECTION LIMIT 5. Only -1 is left out, so 0 is written as a limit.
	/// </summary>
	protected override Node BuildClause(IRole role) =>
		role.ConnectionLimit == -1 // -1 is no limit
			? ClauseTypeNode
			: ClauseTypeNode.AddChildren(
				NodeFactory.CreateKeywordNode(KeyWords.CONNECTION, KeyWords.LIMIT)
				, NodeFactory.CreateNumberConstantNode(role.ConnectionLimit)
			)
			;
}
