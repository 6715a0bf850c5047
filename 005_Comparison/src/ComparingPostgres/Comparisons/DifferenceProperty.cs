/*
 * Names the properties a difference can concern, as class-based enumeration instances that each
 * hold a number and a display string. Difference.DifferenceProperty passes a Difference's
 * PropertyName to the Enumeration parser to get one of these back. The numbers are unique from 1
 * to 65 but are not declared in numeric order, so declaration order says nothing about a value's
 * number.
 */
using Utils;

namespace Comparison;

public class DifferenceProperty: Enumeration<DifferenceProperty>
{
    /// <summary>
    /// Protected, so instances come only from the static fields here or from a derived class.
    /// </summary>
    protected DifferenceProperty(int value, string displayName) : base(value, displayName)
    {
    }

    /// <summary>
    /// The first group covers database-level and table or column settings. Name, Owner, Tablespace,
    /// Default, Statistics and Position use the same strings as the ignore constants in
    /// ComparisonOptions.
    /// </summary>
    public static readonly DifferenceProperty Name = new(1, "Name");
    public static readonly DifferenceProperty Owner = new(2, "Owner");
    public static readonly DifferenceProperty Encoding = new(3, "Encoding");
    public static readonly DifferenceProperty LcCollate = new(4, "LcCollate");
    public static readonly DifferenceProperty LcCType = new(5, "LcCType");
    public static readonly DifferenceProperty Tablespace = new(6, "Tablespace");
    public static readonly DifferenceProperty ConnectionLimit = new(7, "ConnectionLimit");
    public static readonly DifferenceProperty IsTemplate = new(8, "IsTemplate");
    public static readonly DifferenceProperty AllowConnections = new(9, "AllowConnections");
    /// <summary>
    /// From here on, several display strings differ from their field names. ColumnDatatype carries
    /// DataType and Nullable carries AllowsNull, and the second argument, not the field name, is
    /// the text each instance stores.
    /// </summary>
    public static readonly DifferenceProperty ColumnDatatype = new(10, "DataType");
    public static readonly DifferenceProperty Collation = new(11, "Collation");
    public static readonly DifferenceProperty Default = new(12, "Default");
    public static readonly DifferenceProperty Nullable = new(13, "AllowsNull");
    public static readonly DifferenceProperty Statistics = new(14, "Statistics");
    public static readonly DifferenceProperty Position = new(15, "Position");
    public static readonly DifferenceProperty Storage = new(16, "Storage");
    /// <summary>
    /// RowLevelSecurity and ForceRowLevelSecurity carry RowLevelSecurityEnabled and
    /// RowLevelSecurityForced as their text.
    /// </summary>
    public static readonly DifferenceProperty RowLevelSecurity = new(17, "RowLevelSecurityEnabled");
    /// <summary>
    /// Number 65 sits between 17 and 18 in the source; the number passed in, not the position, is
    /// what the value holds.
    /// </summary>
    public static readonly DifferenceProperty TableType = new(65, "OfType");
    public static readonly DifferenceProperty Schema = new(18, "Schema");
    public static readonly DifferenceProperty ForceRowLevelSecurity = new(19, "RowLevelSecurityForced");
    public static readonly DifferenceProperty ClusteredOnIndex = new(20, "ClusteredOnIndex");

    /// <summary>
    /// Constraint, replica, view and column-type properties follow, continuing from 21.
    /// </summary>
    public static readonly DifferenceProperty Deferrable = new(21, "Deferrable");
    public static readonly DifferenceProperty Expression = new(22, "Expression");
    public static readonly DifferenceProperty CanBeInherited = new(23, "CanBeInherited");
    /// <summary>
    /// Field FkMatchType carries the text MatchType.
    /// </summary>
    public static readonly DifferenceProperty FkMatchType = new(24, "MatchType");
    public static readonly DifferenceProperty ReferencedTable = new(25, "ReferencedTable");
    public static readonly DifferenceProperty InitiallyDeferred = new(26, "InitiallyDeferred");
    public static readonly DifferenceProperty ReplicaIdentity = new(27, "ReplicaIdentity");
    public static readonly DifferenceProperty ReplicaIdentityIndex = new(28, "ReplicaIdentityIndex");
    public static readonly DifferenceProperty Logged = new(29, "Logged");
    public static readonly DifferenceProperty WithOids = new(30, "WithOids");
    public static readonly DifferenceProperty Validated = new(31, "Validated");
    /// <summary>
    /// SchemaName is also one of the names ComparisonOptions always skips.
    /// </summary>
    public static readonly DifferenceProperty SchemaName = new(32, "SchemaName");
    public static readonly DifferenceProperty MaxLength = new(33, "MaxLength");
    public static readonly DifferenceProperty Precision = new(34, "Precision");
    public static readonly DifferenceProperty Scale = new(35, "Scale");
    public static readonly DifferenceProperty Query = new(36, "Query");
    public static readonly DifferenceProperty NumDimensions = new(37, "NumDimensions");
    public static readonly DifferenceProperty WithData = new(38, "WithData");
    public static readonly DifferenceProperty IdentityCol = new(39, "IdentityCol");
    public static readonly DifferenceProperty Comment = new(40, "Comment");
    public static readonly DifferenceProperty IsArray = new(41, "IsArray");
    public static readonly DifferenceProperty IsScriptable = new(42, "IsScriptable");
    public static readonly DifferenceProperty IsPrimaryKey = new(43, "IsPrimaryKey");
    public static readonly DifferenceProperty HasPrecision = new(44, "HasPrecision");
    public static readonly DifferenceProperty HasLength = new(45, "HasLength");
    public static readonly DifferenceProperty IsSerial = new(46, "IsSerial");
    public static readonly DifferenceProperty Collatable = new(47, "Collatable");
    /// <summary>
    /// Routine-related entries follow: return type, definition, language, volatility and related
    /// flags.
    /// </summary>
    public static readonly DifferenceProperty ReturnType = new(48, "ReturnType");
    public static readonly DifferenceProperty Definition = new(49, "Definition");
    public static readonly DifferenceProperty LinkSymbol = new(50, "LinkSymbol");
    public static readonly DifferenceProperty Language = new(51, "Language");
    public static readonly DifferenceProperty FunctionVolatility = new(52, "FunctionVolatility");
    /// <summary>
    /// OnDelete and OnUpdate belong together but hold 53 and 57.
    /// </summary>
    public static readonly DifferenceProperty OnDelete = new(53, "OnDelete");
    public static readonly DifferenceProperty DataTypeSchema = new(54, "DataTypeSchema");
    public static readonly DifferenceProperty StorageIsDefaultForType = new(55, "StorageIsDefaultForType");
    public static readonly DifferenceProperty ReferencedTableSchema = new(56, "ReferencedTableSchema");
    public static readonly DifferenceProperty OnUpdate = new(57, "OnUpdate");
    public static readonly DifferenceProperty SecurityDefiner = new(58, "SecurityDefiner");
    public static readonly DifferenceProperty ReturnsSet = new(59, "ReturnsSet");
    public static readonly DifferenceProperty ConstraintName = new(60, "ConstraintName");
    public static readonly DifferenceProperty ParallelMode = new(61, "ParallelMode");
    public static readonly DifferenceProperty Strict = new(62, "Strict");
    public static readonly DifferenceProperty ReturnTypeSchema = new(63, "ReturnTypeSchema");
    /// <summary>
    /// 64 is the last declared number; 65 is already taken by TableType, so the next free number is
    /// 66.
    /// </summary>
    public static readonly DifferenceProperty IsGenerated = new(64, "IsGenerated");
}
