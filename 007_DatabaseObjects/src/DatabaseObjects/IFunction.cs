/*
 * Defines a function or procedure: arguments, return type and schema, body text or object file and
 * link symbol, cost and row estimates, volatility, parallel mode, behaviour flags, settings and
 * privileges.
 */
namespace DatabaseObjects {
    public interface IFunction : INameable {
        string BaseName { get; set; }
        string Owner { get; set; }
        string Language { get; set; }
        string ReturnType { get; set; }
        string ReturnTypeSchema { get; set; }
        string Definition { get; set; }
        string ObjectFileName { get; set; }
        string LinkSymbol { get; set; }
        Volatility FunctionVolatility { get; set; }
        /// <summary>
        /// Volatile and UNSAFE are the zero values of their enums, so unset modes read as those.
        /// </summary>
        ParallelOption ParallelMode { get; set; }
        float Cost { get; set; }
        float Rows { get; set; }
        bool Strict { get; set; }
        bool LeakProof { get; set; }
        bool ReturnsSet { get; set; }
        bool SecurityDefiner { get; set; }
        bool Window { get; set; }
        /// <summary>
        /// Procedure tells procedures apart from functions, which share this same shape.
        /// </summary>
        bool Procedure { get; set; }
        List<IFunctionArgument> Arguments { get; set; }
        /// <summary>
        /// Settings are held here as plain strings, unlike the structured name-value entries that
        /// IConfigurationParameters uses.
        /// </summary>
        List<string> ConfigurationParameters { get; set; }
        List<ObjectAcl> Privileges { get; set; }
    }
}
