/*
 * Provides one settable name record that is the concrete type behind many name interfaces, and the
 * base of the access-control, privilege and role-member entries.
 */
namespace DatabaseObjects {
    public class DatabaseObjectName : IParentTableName, INameable, IRuleName, IDatabaseObjectName, ITableName, IRoleName, IEnumLabel, IFunctionName, IOperatorName, IDataTypeName, IForeignServerName, ITriggerEvent {
        public string SchemaName { get; set; } = string.Empty;
        public string Comment { get; set; } = string.Empty;
        /// <summary>
        /// Sets only Name; SchemaName and Comment keep their empty defaults and Oid stays 0.
        /// </summary>
        public DatabaseObjectName(string objName) {
            Name = objName;
        }

        /// <summary>
        /// Leaves Name null until a caller sets it.
        /// </summary>
        public DatabaseObjectName() {
        }

        public string Name { get; set; }
        public uint Oid { get; set; }
    }
}
