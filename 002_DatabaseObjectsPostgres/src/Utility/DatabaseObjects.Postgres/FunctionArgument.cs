/*
 * Plain settable model for one IFunctionArgument, holding its type, name, mode, default text and
 * array flag, with no logic.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class FunctionArgument : IFunctionArgument
    {
        public string ArgumentType { get; set; }
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
        public ArgMode ArgumentMode { get; set; }
        public string Default { get; set; }
        public bool IsArray { get; set; }
    }
}
