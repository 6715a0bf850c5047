/*
 * Builds the same IFunction model as FunctionFactory, but from a V2 pg_proc row whose owner,
 * schema, language and return type are already names. Argument types come from a dictionary of
 * type rows keyed by OID. The order is the same: scalar fields, parallel and volatility codes,
 * privileges, then arguments with defaults, and last the name built from them. Default splitting
 * reuses FunctionFactory.SplitDefaults. When that gives a different count than ProNArgDefaults, it
 * falls back to carving defaults out of the full argument text.
 */
using Catalogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DatabaseObjects.Postgres
{
    public class FunctionMaker
    {
        public IFunction CreateFunction(Catalogs.V2.PgProc pgFunction, IDictionary<Oid, PgFunctionArgumentType> pgFunctionArgumentTypes)
        {
            // ReturnType is converted from a type name already on the row, so no type lookup is
            // needed here.
            Function function = new Function()
            {
                BaseName = pgFunction.ProName,
                Owner = pgFunction.ProOwner,
                SchemaName = pgFunction.ProNamespace,
                Oid = pgFunction.Oid.Value,
                Language = pgFunction.ProLang,
                ReturnType = DataType.GetDataTypeCommonName(pgFunction.ProRetType),
                ReturnTypeSchema = pgFunction.ProRetTypeSchema,
                Definition = CheckExpressionNormalizer.NormalizeFunctionBody(pgFunction.ProSrc),
                Strict = pgFunction.ProIsStrict,
                Cost = pgFunction.ProCost,
                Rows = pgFunction.ProRows,
                ReturnsSet = pgFunction.ProRetSet,
                LeakProof = pgFunction.ProLeakProof,
                SecurityDefiner = pgFunction.ProSecDef,
                Window = pgFunction.ProIsWindow,
                ObjectFileName = pgFunction.ProBin ?? string.Empty,
                LinkSymbol = string.IsNullOrEmpty(pgFunction.ProBin) ? string.Empty: (pgFunction.ProSrc ?? string.Empty),
                Procedure = pgFunction.ProKind == 'p',
                ConfigurationParameters = pgFunction.ProConfig?.ToList() ?? new List<string>(),
                Comment = pgFunction.Comment ?? string.Empty
            };

            SetParallel(function, pgFunction);
            SetVolatility(function, pgFunction);

            function.Privileges = FactoryUtils.CreatePrivileges(pgFunction.ProAcl);
            try
            {
                SetArguments(function, pgFunctionArgumentTypes, pgFunction);
            }
            catch (Exception ex)
            {
                throw new Exception($"Problem setting arguments of function {pgFunction.ProName} with oid {pgFunction.Oid}", ex);
            }

            // This must follow SetArguments, since the name is built from the finished argument
            // list.
            function.Name = GetFunctionName(pgFunction.ProName, function.Arguments);
            return function;
        }

        /// <summary>
        /// Same format as FunctionFactory: IN a integer and OUT b text on 'f' give 'f(a integer,
        /// OUT b text)'.
        /// </summary>
        private string GetFunctionName(string proName, List<IFunctionArgument> arguments)
        {
            var args = arguments.Where(a => a.ArgumentMode != ArgMode.TABLE).Select(a => ((a.ArgumentMode == ArgMode.IN ? string.Empty : a.ArgumentMode.ToString()) + " " + (a.Name ?? string.Empty) + " " + a.ArgumentType).Trim());
            return proName + "(" + string.Join(", ", args) + ")";
        }

        /// <summary>
        /// Unknown or null provolatile codes become Volatile.
        /// </summary>
        private void SetVolatility(Function function, Catalogs.V2.PgProc pgFunction)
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
        /// Unknown or null proparallel codes become UNSAFE.
        /// </summary>
        private void SetParallel(Function function, Catalogs.V2.PgProc pgFunction)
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

        /// <summary>
        /// Unlike FunctionFactory, a missing argument name becomes an empty string in both
        /// branches, and the schema is taken as a name straight from the type row.
        /// </summary>
        private void SetArguments(IFunction function, IDictionary<Oid, PgFunctionArgumentType> pgFunctionArgumentTypes, Catalogs.V2.PgProc pgFunction)
        {
            if (pgFunction.ProAllArgTypes == null)
            {
                if (!string.IsNullOrWhiteSpace(pgFunction.ProArgTypes))
                {
                    function.Arguments = pgFunction.ProArgTypes?.Split(" ")?.Select((t, i) =>
                    {
                        // A type OID missing from the dictionary makes this indexer throw, which
                        // CreateFunction wraps with the routine's name and OID.
                        var argType = pgFunctionArgumentTypes[new Oid(uint.Parse(t))];
                        return new FunctionArgument()
                        {
                            ArgumentType = DataType.GetDataTypeCommonName(argType.TypName),
                            ArgumentMode = ArgMode.IN,
                            Name = pgFunction.ProArgNames?[i] ?? string.Empty,
                            SchemaName = argType.TypNamespace ?? string.Empty,
                            IsArray = argType.TypArray == Oid.Zero && argType.TypName.StartsWith('_')
                        };
                    }).ToList<IFunctionArgument>();
                }
            }
            else
            {
                function.Arguments = pgFunction.ProAllArgTypes.Select((t, i) =>
                {
                    var argType = pgFunctionArgumentTypes[t];
                    return new FunctionArgument()
                    {
                        ArgumentType = DataType.GetDataTypeCommonName(argType.TypName),
                        ArgumentMode = (ArgMode)pgFunction.ProArgModes[i],
                        Name = pgFunction.ProArgNames?[i] ?? string.Empty,
                        SchemaName = argType.TypNamespace ?? string.Empty,
                        IsArray = argType.TypArray == Oid.Zero && argType.TypName.StartsWith('_')
                    };
                }).ToList<IFunctionArgument>();
            }
            if (pgFunction.ProNArgDefaults > 0)
            {
                // A single default needs no splitting. It goes to the last IN or INOUT argument
                // without a default.
                if (pgFunction.ProNArgDefaults == 1) // optimisation to avoid extra string manipulation
                {
                    function.Arguments.FindLast(a => (a.ArgumentMode == ArgMode.IN || a.ArgumentMode == ArgMode.INOUT)
                        && string.IsNullOrWhiteSpace(a.Default)).Default = pgFunction.ProArgDefaults.Trim();
                }
                else
                {
                    var defaults = FunctionFactory.SplitDefaults(pgFunction.ProArgDefaults);
                    // The count check detects default texts that the quote and bracket scanner
                    // does not split into exactly ProNArgDefaults parts.
                    if (defaults.Count != pgFunction.ProNArgDefaults)
                    {
                        // regex does not work for all complex defaults
                        // alternative method for splitting
                        var functionIdentityArgs = Regex.Split(pgFunction.ProFunctionIdentityArguments, ",");
                        // Removing each identity piece from the full text leaves separators and
                        // 'DEFAULT expr' fragments. Example: full text 'a integer, b integer
                        // DEFAULT 5' splits into ',' and ' DEFAULT 5'. After trimming, stripping
                        // and dropping empties, that leaves just '5'.
                        defaults = pgFunction.ProFunctionArguments.Split(functionIdentityArgs, StringSplitOptions.RemoveEmptyEntries)
                            .Select(s => s.Trim(new char[] { ',', ' ' }).Replace("DEFAULT ", "")).Where(s => !string.IsNullOrEmpty(s)).ToList();
                    }
                    // Defaults are assigned right to left, so the last default lands on the last
                    // input argument still lacking one.
                    for (int i = defaults.Count - 1; i > -1; i--)
                    {
                        function.Arguments.FindLast(a => (a.ArgumentMode == ArgMode.IN || a.ArgumentMode == ArgMode.INOUT)
                        && string.IsNullOrWhiteSpace(a.Default)).Default = defaults[i].Trim();
                    }
                }
                
            }

            // Callers always get a list, which is empty when the routine takes no arguments.
            function.Arguments = function.Arguments ?? new List<IFunctionArgument>();
        }
    }
}
