/*
 * Defines a fixed set of named object kinds, each a static instance built from an integer value
 * and a display label that are handed to the Enumeration<ComparisonObjectType> base from Utils.
 * Comparison code can refer to a kind through a field such as Table or Column instead of a raw
 * number or string. The public members use the values 0 through 63 with no repeats, but the
 * numbers do not follow declaration order. Several labels also differ in wording or spacing from
 * their field names.
 */
using Utils;

namespace Comparison.Comparers.Cluster;

public class ComparisonObjectType : Enumeration<ComparisonObjectType>
{
    /// <summary>
    /// Passes both arguments straight to the base and does no work of its own; every member below
    /// is built through it with the target-typed new(value, label) form.
    /// </summary>
    public ComparisonObjectType(int value, string displayName)
        : base(value, displayName)
    {
    }

    public static readonly ComparisonObjectType Database =
        new(0, "Database");

    public static readonly ComparisonObjectType Cast =
        new(1, "Cast");

    public static readonly ComparisonObjectType Trigger =
        new(2, "Trigger");

    public static readonly ComparisonObjectType Cluster =
        new(3, "Cluster");

    public static readonly ComparisonObjectType Table =
        new(4, "Table");

    /// <summary>
    /// Labels may contain spaces, as here, so they read as text and cannot be used as identifiers.
    /// </summary>
    public static readonly ComparisonObjectType StorageParameter =
        new(5, "Storage parameter");

    public static readonly ComparisonObjectType ParentTable =
        new(6, "Parent table");

    public static readonly ComparisonObjectType Column =
        new(7, "Column");

    /// <summary>
    /// Rule is declared among the table parts but takes 63, one past ConfigurationParameters at 62,
    /// so its value does not match its position; to keep the numbers free of repeats, a new member
    /// needs a value not already used in this class, which today means 64 or above rather than one
    /// inferred from where it sits.
    /// </summary>
    public static readonly ComparisonObjectType Rule =
        new(63, "Rule");

    /// <summary>
    /// Numbering resumes at 8 here, continuing the run 0 through 7 that comes before Rule.
    /// </summary>
    public static readonly ComparisonObjectType CheckConstraint =
        new(8, "Check constraint");

    public static readonly ComparisonObjectType PrimaryKeyConstraint =
        new(9, "Primary key constraint");

    public static readonly ComparisonObjectType UniqueConstraint =
        new(10, "Unique constraint");

    public static readonly ComparisonObjectType ForeignKeyConstraint =
        new(11, "Foreign key constraint");

    public static readonly ComparisonObjectType AttributeOption =
        new(12, "Attribute option");

    public static readonly ComparisonObjectType View =
        new(13, "View");

    public static readonly ComparisonObjectType Function =
        new(14, "Function");

    public static readonly ComparisonObjectType Role =
        new(15, "Role");

    public static readonly ComparisonObjectType Index =
        new(16, "Index");

    public static readonly ComparisonObjectType Schema =
        new(17, "Schema");

    public static readonly ComparisonObjectType CompositeType =
        new(18, "Composite type");

    public static readonly ComparisonObjectType Domain =
        new(19, "Domain");

    public static readonly ComparisonObjectType Extension =
        new(20, "Extension");

    public static readonly ComparisonObjectType MaterializedView =
        new(21, "Materialized view");

    /// <summary>
    /// ColumnName, value 22, is a separate kind from Column, value 7, with its own label; the same
    /// split exists for TableName, RoleName, FunctionName, OperatorName and ForeignServerName.
    /// </summary>
    public static readonly ComparisonObjectType ColumnName =
        new(22, "Column name");

    public static readonly ComparisonObjectType Procedure =
        new(23, "Procedure");

    public static readonly ComparisonObjectType AccessMethod =
        new(24, "Access method");

    public static readonly ComparisonObjectType Conversion =
        new(25, "Conversion");

    public static readonly ComparisonObjectType EventTrigger =
        new(26, "Event trigger");

    public static readonly ComparisonObjectType ForeignDataWrapper =
        new(27, "Foreign data wrapper");

    public static readonly ComparisonObjectType OperatorFamily =
        new(28, "Operator family");

    /// <summary>
    /// The label is written as one word, Tablespace, while the field name splits it as TableSpace.
    /// </summary>
    public static readonly ComparisonObjectType TableSpace =
        new(29, "Tablespace");

    /// <summary>
    /// The label is only Server, shorter than the field name ForeignServer; ForeignServerName,
    /// value 51, keeps the full wording in its label.
    /// </summary>
    public static readonly ComparisonObjectType ForeignServer =
        new(30, "Server");

    public static readonly ComparisonObjectType TextSearchParser =
        new(31, "Text search parser");

    public static readonly ComparisonObjectType TextSearchTemplate =
        new(32, "Text search template");

    public static readonly ComparisonObjectType TextSearchConfiguration =
        new(33, "Text search configuration");

    public static readonly ComparisonObjectType TextSearchDictionary =
        new(34, "Text search dictionary");

    public static readonly ComparisonObjectType UserMapping =
        new(35, "User mapping");

    public static readonly ComparisonObjectType Publication =
        new(36, "Publication");

    public static readonly ComparisonObjectType Subscription =
        new(37, "Subscription");

    public static readonly ComparisonObjectType Statistics =
        new(38, "Statistics");

    public static readonly ComparisonObjectType TableName =
        new(39, "Table name");

    public static readonly ComparisonObjectType Policy =
        new(40, "Policy");

    public static readonly ComparisonObjectType RoleName =
        new(41, "Role name");

    public static readonly ComparisonObjectType Enum =
        new(42, "Enum");

    public static readonly ComparisonObjectType EnumLabel =
        new(43, "Enum label");

    public static readonly ComparisonObjectType Collation =
        new(44, "Collation");

    public static readonly ComparisonObjectType Sequence =
        new(45, "Sequence");

    public static readonly ComparisonObjectType Operator =
        new(46, "Operator");

    public static readonly ComparisonObjectType FunctionName =
        new(47, "Function name");

    /// <summary>
    /// The label is spelled Datatype name while the field uses DataTypeName.
    /// </summary>
    public static readonly ComparisonObjectType DataTypeName =
        new(48, "Datatype name");

    public static readonly ComparisonObjectType OperatorName =
        new(49, "Operator name");

    public static readonly ComparisonObjectType ForeignTable =
        new(50, "Foreign table");

    public static readonly ComparisonObjectType ForeignServerName =
        new(51, "Foreign server name");

    public static readonly ComparisonObjectType FunctionArgument =
        new(52, "Function argument");

    /// <summary>
    /// The label Partition options drops the words Partitioned and Table from the field name.
    /// </summary>
    public static readonly ComparisonObjectType PartitionedTableOptions =
        new(53, "Partition options");

    /// <summary>
    /// The label capitalises Event, as a few later labels such as ACL Item and Role Member do,
    /// whereas most earlier multi-word labels keep the second word in lower case.
    /// </summary>
    public static readonly ComparisonObjectType TriggerEvent =
        new(54, "Trigger Event");
    
    public static readonly ComparisonObjectType AclItem =
        new(55, "ACL Item");
    
    public static readonly ComparisonObjectType Privilege =
        new(56, "Privilege");
    
    public static readonly ComparisonObjectType RoleMember =
        new(57, "Role Member");
    
    public static readonly ComparisonObjectType Aggregate =
        new(58, "Aggregate");
    
    public static readonly  ComparisonObjectType Range = 
        new(59, "Range");
    
    public static readonly ComparisonObjectType TablePartition = 
        new(60, "Table partition");
    
    /// <summary>
    /// ConfigurationParameter, labelled Parameter with value 61, and ConfigurationParameters,
    /// labelled Configuration Parameters with value 62, are distinct kinds despite near-identical
    /// field names, so code matching on either must pick the one it means.
    /// </summary>
    public static readonly ComparisonObjectType ConfigurationParameter =
        new(61, "Parameter");
    
    public static readonly ComparisonObjectType ConfigurationParameters =
        new(62, "Configuration Parameters");

    internal static readonly ComparisonObjectType Type;
    internal static readonly ComparisonObjectType Language;
    internal static readonly ComparisonObjectType OperatorClass;

    internal static readonly ComparisonObjectType PrimaryKeyConstraintStorageParameters;

    internal static readonly ComparisonObjectType ConstraintColumns;
    
    internal static readonly ComparisonObjectType CheckConstraints;
}
