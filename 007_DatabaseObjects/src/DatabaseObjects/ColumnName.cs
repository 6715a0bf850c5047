/*
 * Describes one key entry, either a plain column Name or, when IsExpression is set, an Expression,
 * together with its sort direction, null placement and operator class.
 */
namespace DatabaseObjects {
    public class ColumnName : IColumnName {
        public bool IsExpression { get; set; }
        public string Expression { get; set; }
        /// <summary>
        /// SchemaName, Comment and OperatorClassName start empty rather than null, unlike Name and
        /// Expression.
        /// </summary>
        public string SchemaName { get; set; } = string.Empty;
        public string Comment { get; set; } = string.Empty;
        public string OperatorClassName { get; set; } = string.Empty;
        public bool IsDescending { get; set; }
        public bool NullsFirst { get; set; }

        public string Name { get; set; }
        public uint Oid { get; set; }
    }
}
