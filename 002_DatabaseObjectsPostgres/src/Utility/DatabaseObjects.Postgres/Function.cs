/*
 * Plain mutable model of a PostgreSQL function or procedure implementing IFunction; it holds
 * values only and contains no logic.
 */
using System.Collections.Generic;
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class Function: IFunction
    {
        public string Name { get; set; }
        public string Owner { get; set; }
        public string BaseName { get; set; }
        public string SchemaName { get; set; }
        public string Comment { get; set; }
        public uint Oid { get; set; }
        public string Language { get; set; }
        public string ReturnType { get; set; }
        public string ReturnTypeSchema { get; set; }
        public string Definition { get; set; }
        /// <summary>
        /// FunctionVolatility and ParallelMode use the enum types Volatility and ParallelOption
        /// rather than raw catalog codes.
        /// </summary>
        public Volatility FunctionVolatility { get; set; }
        public bool Strict { get; set; }
        public List<IFunctionArgument> Arguments { get; set; }
        public bool LeakProof { get; set; }
        public bool ReturnsSet { get; set; }
        public bool SecurityDefiner { get; set; }
        public bool Window { get; set; }
        public bool Procedure { get; set; }
        public ParallelOption ParallelMode { get; set; }
        public float Cost { get; set; }
        public float Rows { get; set; }
        public string ObjectFileName { get; set; }
        public string LinkSymbol { get; set; }
        /// <summary>
        /// ConfigurationParameters and Privileges have no initializer, so they are null until
        /// assigned, unlike the factories' privilege lists, which are never null.
        /// </summary>
        public List<string> ConfigurationParameters { get; set; }
        public List<ObjectAcl> Privileges { get; set; }
    }
}
