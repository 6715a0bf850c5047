/*
 * Marker interfaces that add no members to INameable. They let code tell a table name, role name,
 * trigger event and the other name kinds apart by type.
 */
namespace DatabaseObjects {
    public interface IDatabaseObjectName : INameable { }
    public interface ITableName : INameable { }
    public interface IRoleName : INameable { }
    public interface IEnumLabel : INameable { }
    public interface IFunctionName : INameable { }
    public interface IOperatorName : INameable { }
    public interface IDataTypeName : INameable { }
    public interface IForeignServerName : INameable { }
    public interface ITriggerEvent : INameable { }
    public interface IParentTableName : INameable { }
    public interface IRuleName : INameable { }
}
