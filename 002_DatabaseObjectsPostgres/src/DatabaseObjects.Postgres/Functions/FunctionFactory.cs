/*
 * Builds an IFunction model of one PostgreSQL routine from a pg_proc row, resolving owner, schema,
 * language and type OIDs through the PgCatalog dictionaries. CreateFunction sets the scalar fields
 * first and maps the one-letter parallel and volatility codes. It then builds the argument list
 * and attaches defaults, and only then derives the display name, because the name is made from the
 * finished arguments. Any error while building arguments is rethrown with the routine's name and
 * OID. SplitDefaults is internal static, so FunctionMaker reuses the same default splitting.
 */
using Catalogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DatabaseObjects.Postgres
{
    public class FunctionFactory
    {
        public IFunction CreateFunction(PgCatalog catalog, PgProc pgFunction)
        {
            // The return type row is fetched once because both its name and its namespace OID feed
            // the fields below.
            var type = catalog.PgTypes[pgFunction.ProRetType];
            // ProBin holds an object file for C-language routines, and ProSrc then holds the link
            // symbol. So LinkSymbol takes ProSrc only when ProBin is non-empty. ProKind 'p' marks
            // a procedure.
            Function function = new Function()
            {
                BaseName = pgFunction.ProName,
                Owner = catalog.PgRoles[pgFunction.ProOwner].RolName,
                SchemaName = catalog.PgNamespaces[pgFunction.ProNamespace].NspName,
                Oid = pgFunction.Oid.Value,
                Language = catalog.PgLangs[pgFunction.ProLang].LanName,
                ReturnType = DataType.GetDataTypeCommonName(type.TypName),
                ReturnTypeSchema = catalog.PgNamespaces[type.TypNamespace].NspName,
                Definition = CheckExpressionNormalizer.NormalizeFunctionBody(pgFunction.ProSrc),
                Strict = pgFunction.ProIsStrict,
                Cost = pgFunction.ProCost,
                Rows = pgFunction.ProRows,
                ReturnsSet = pgFunction.ProRetSet,
                LeakProof = pgFunction.ProLeakProof,
                SecurityDefiner = pgFunction.ProSecDef,
                Window = pgFunction.ProIsWindow,
                ObjectFileName = pgFunction.ProBin ?? string.Empty,
                LinkSymbol = string.IsNullOrEmpty(pgFunction.ProBin) ? string.Empty : (pgFunction.ProSrc ?? string.Empty),
                Procedure = pgFunction.ProKind == 'p',
                ConfigurationParameters = pgFunction.ProConfig?.ToList() ?? new List<string>(),
                Comment = pgFunction.Comment ?? string.Empty
            };

            // Any code these helpers don't test for falls back to UNSAFE and Volatile.
            SetParallel(function, pgFunction);
            SetVolatility(function, pgFunction);

            function.Privileges = FactoryUtils.CreatePrivileges(pgFunction.ProAcl);
            try
            {
                SetArguments(function, catalog, pgFunction);
            }
            catch (Exception ex)
            {
                // The caught exception is kept as InnerException, so the underlying lookup or
                // parse error stays visible.
                throw new Exception($"Problem setting arguments of function {pgFunction.ProName} with oid {pgFunction.Oid}", ex);
            }
            // Name must be set after SetArguments, because GetFunctionName reads
            // function.Arguments, which is non-null once SetArguments returns.
            function.Name = GetFunctionName(pgFunction.ProName, function.Arguments);
            return function;
        }
        /// <summary>
        /// Builds a signature-like name from the non-TABLE arguments. IN adds no prefix, other
        /// modes add the ArgMode name, and each part is trimmed. Example: 'f' with IN a integer and
        /// OUT b text gives 'f(a integer, OUT b text)'.
        /// </summary>
        private string GetFunctionName(string proName, List<IFunctionArgument> arguments)
        {
            var args = arguments.Where(a => a.ArgumentMode != ArgMode.TABLE).Select(a => (( a.ArgumentMode == ArgMode.IN ? string.Empty : a.ArgumentMode.ToString()) + " " + (a.Name ?? string.Empty) + " " + a.ArgumentType).Trim());
            return proName + "(" + string.Join(", ", args) + ")";
        }
        /// <summary>
        /// Maps provolatile: 'i' is immutable, 's' is stable, and any other value, null included,
        /// is volatile.
        /// </summary>
        private void SetVolatility(Function function, PgProc pgFunction)
        {
            if (pgFunction.ProVolatile == "i")
            {
                function.FunctionVolatility = Volatility.Immutable;
            }
            else if (pgFunction.ProVolatile == "s")
            {
                function.FunctionVolatility = Volatility.Stable;
            }
            else
            {
                function.FunctionVolatility = Volatility.Volatile;
            }
        }

        /// <summary>
        /// Maps proparallel: 's' is safe, 'r' is restricted, and any other value, null included, is
        /// unsafe.
        /// </summary>
        private void SetParallel(Function function, PgProc pgFunction)
        {
            if (pgFunction.ProParallel == "s")
            {
                function.ParallelMode = ParallelOption.SAFE;
            }
            else if (pgFunction.ProParallel == "r")
            {
                function.ParallelMode = ParallelOption.RESTRICTED;
            }
            else
            {
                function.ParallelMode = ParallelOption.UNSAFE;
            }
        }

        private void SetArguments(IFunction function, PgCatalog catalog, PgProc pgFunction)
        {
            // When ProAllArgTypes is null, every argument is IN and the types come from
            // ProArgTypes, a space-separated list of type OIDs.
            if (pgFunction.ProAllArgTypes == null)
            {
                // A blank ProArgTypes means no arguments. Arguments stays unset here and becomes
                // an empty list at the end.
                if (!string.IsNullOrWhiteSpace(pgFunction.ProArgTypes))
                {
                    function.Arguments = pgFunction.ProArgTypes?.Split(" ")?.Select((t, i) =>
                    {
                        var argType = catalog.PgTypes[new Oid(uint.Parse(t))];
                        // An argument counts as an array when its type has no array type of its
                        // own and the type name starts with an underscore. ProArgNames is read by
                        // position, so it must line up with the type list.
                        return new FunctionArgument()
                        {
                            ArgumentType = DataType.GetDataTypeCommonName(argType.TypName),
                            ArgumentMode = ArgMode.IN,
                            Name = pgFunction.ProArgNames?[i] ?? string.Empty,
                            SchemaName = catalog.PgNamespaces[argType.TypNamespace].NspName,
                            IsArray = argType.TypArray == Oid.Zero && argType.TypName.StartsWith('_')
                        };
                    }).ToList<IFunctionArgument>();
                }
            }
            else
            {
                // The mode code is cast directly to ArgMode, so the enum values must equal the
                // stored codes. ProArgModes needs an entry for every type. Name stays null when
                // there are no argument names.
                function.Arguments = pgFunction.ProAllArgTypes?.Select((t, i) =>
                {
                    var argType = catalog.PgTypes[t];
                    return new FunctionArgument()
                    {
                        ArgumentType = DataType.GetDataTypeCommonName(argType.TypName),
                        ArgumentMode = (ArgMode)pgFunction.ProArgModes[i],
                        Name = pgFunction.ProArgNames?[i],
                        SchemaName = catalog.PgNamespaces[argType.TypNamespace].NspName,
                        IsArray = argType.TypArray == Oid.Zero && argType.TypName.StartsWith('_')
                    };
                }).ToList<IFunctionArgument>();
            }
            // Defaults belong to the trailing input arguments. Each assignment therefore targets
            // the last IN or INOUT argument that still has no default. If none is left, FindLast
            // yields null and the assignment throws.
            if (pgFunction.ProNArgDefaults > 0)
            {
                if (pgFunction.ProNArgDefaults == 1) // optimisation to avoid extra string manipulation
                {
                    // With a single default, the whole text is that default, so no splitting is
                    // needed.
                    function.Arguments.FindLast(a => (a.ArgumentMode == ArgMode.IN || a.ArgumentMode == ArgMode.INOUT) 
                        && string.IsNullOrWhiteSpace(a.Default)).Default = pgFunction.ProArgDefaults.Trim();
                }
                else
                {
                    // Walking backwards pairs the last default with the last input argument.
                    // Example: inputs a, b, c with defaults '1, 2' give c = 2, then b = 1, and a
                    // gets none.
                    var defaults = SplitDefaults(pgFunction.ProArgDefaults);
                    for(int i = defaults.Count - 1; i > -1; i--)
                    {
                        function.Arguments.FindLast(a => (a.ArgumentMode == ArgMode.IN || a.ArgumentMode == ArgMode.INOUT)
                        && string.IsNullOrWhiteSpace(a.Default)).Default = defaults[i].Trim();
                    }
                }
            }

            // Ensures a non-null list for GetFunctionName when no argument list was built.
            function.Arguments = function.Arguments ?? new List<IFunctionArgument>();
        }

        /// <summary>
        /// Splits only at commas outside quotes, parentheses and brackets, and returns the parts
        /// untrimmed. Example: "1, 'a,b', ARRAY[1,2]" yields "1", " 'a,b'" and " ARRAY[1,2]". An
        /// empty string yields one empty part.
        /// </summary>
        internal static List<string> SplitDefaults(string value)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool inSingle = false, inDouble = false;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // Inside a quoted run only the closing quote matters, so commas and brackets in
                // literals neither split nor change depth.
                if (inSingle) { if (c == '\'') inSingle = false; }
                else if (inDouble) { if (c == '"') inDouble = false; }
                else if (c == '\'') inSingle = true;
                else if (c == '"') inDouble = true;
                else if (c == '(' || c == '[') depth++;
                else if (c == ')' || c == ']') depth--;
                else if (c == ',' && depth == 0)
                {
                    parts.Add(value.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // The tail after the last top-level comma is always added, so n top-level commas give
            // n + 1 parts.
            parts.Add(value.Substring(start));
            return parts;
        }
    }
}
