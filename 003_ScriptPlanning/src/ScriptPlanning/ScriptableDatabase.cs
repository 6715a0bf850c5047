/*
 * Adapts a comparison-side database description to the scripting-side database interface, so
 * scripting code can read ownership, encoding, locale and connection settings without depending on
 * comparison types.
 */
using DatabaseObjects;

namespace ScriptPlanning;

internal class ScriptableDatabase : Scripting.ScriptableDatabaseObjects.Interfaces.IDatabase
{
	private Comparing.ComparableDatabaseObjects.Interfaces.IDatabase createDatabaseComparison;

	public ScriptableDatabase(Comparing.ComparableDatabaseObjects.Interfaces.IDatabase createDatabaseComparison)
	{
		this.createDatabaseComparison = createDatabaseComparison;
	}

	/// <summary>
	/// Each forwarded getter reads the wrapped object on every access, so later changes to it show
	/// through.
	/// </summary>
	public string Owner => createDatabaseComparison.Owner;

	public string Encoding => createDatabaseComparison.Encoding;

	public string LcCollate => createDatabaseComparison.LcCollate;

	public string LcCType => createDatabaseComparison.LcCType;

	public string Tablespace => createDatabaseComparison.Tablespace;

	public int ConnectionLimit => createDatabaseComparison.ConnectionLimit;

	public bool IsTemplate => createDatabaseComparison.IsTemplate;

	public bool AllowConnections => createDatabaseComparison.AllowConnections;

	/// <summary>
	/// Unlike the forwarded properties above, these five are stored values not taken from the
	/// wrapped object; they stay at their defaults until a caller sets them.
	/// </summary>
	public string Name { get; set; }

	public string SchemaName { get; set; }

	public string Comment { get; set; }

	public uint Oid { get; set; }

	public List<ObjectAcl> Privileges { get; set; }
}
