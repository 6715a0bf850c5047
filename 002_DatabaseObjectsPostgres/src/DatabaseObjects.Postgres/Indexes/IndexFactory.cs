/*
 * Builds Postgres index descriptions either from catalog rows read from a database or from values
 * parsed out of a schema dump. CreateIndex looks up the index row, access method, owning table and
 * schema by oid, then BuildColumns walks the index's key list. It resolves plain attribute numbers
 * to column names and gives each zero key the next expression from the comma-split expression
 * text. Keys past the key-attribute count become included columns rather than key columns.
 */
using Catalogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DatabaseObjects.Postgres
{
    public class IndexFactory
    {
        public static IIndex CreateIndex(Catalogs.PgCatalog pgCatalog, Catalogs.PgClass pgClass)
        {
            var pgIndex = pgCatalog.PgIndexes[pgClass.Oid];
            // An access method oid with no catalog entry falls back to "btree".
            var accessMethod = pgCatalog.PgAccessMethods.ContainsKey(pgClass.RelAm) ? pgCatalog.PgAccessMethods[pgClass.RelAm].AmName : "btree";
            var tableIndexIsOn = pgCatalog.PgClasses[pgIndex.IndRelId];
            var schemaName = pgCatalog.PgNamespaces[pgClass.RelNamespace].NspName;
            // The predicate is normalized first, and a null result is stored as an empty string.
            var index = new Index
            {
                Name = pgClass.RelName,
                Oid = pgClass.Oid.Value,
                SchemaName = schemaName,
                IsUnique = pgIndex.IndIsUnique,
                IsImmediate = pgIndex.IndImmediate,
                IsExclusion = pgIndex.IndIsExclusion,
                AccessMethod = accessMethod,
                TableName = tableIndexIsOn.RelName,
                Predicate = CheckExpressionNormalizer.NormalizeLiveExpression(pgIndex.IndPred) ?? string.Empty,
                Comment = pgClass.Comment ?? string.Empty
            };
            // Columns are built after the index is populated because the error message inside
            // BuildColumns reads Name and Oid.
            BuildColumns(pgCatalog, tableIndexIsOn, pgIndex, index);
            return index;
        }

        /// <summary>Creates an index from parsed SQL (e.g. schema dump).</summary>
        public static IIndex CreateFromDump(string name, string schemaName, string tableName, bool isUnique, string accessMethod, List<IColumnName> columns, List<IColumnName>? includedColumns = null, string? predicate = null)
        {
            // A dumped index is always marked immediate and gets no Oid, and null arguments become
            // "btree", empty lists or empty strings.
            return new Index
            {
                Name = name,
                SchemaName = schemaName,
                TableName = tableName,
                IsUnique = isUnique,
                IsImmediate = true,
                AccessMethod = accessMethod ?? "btree",
                Columns = columns ?? new List<IColumnName>(),
                IncludedColumns = includedColumns ?? new List<IColumnName>(),
                Predicate = predicate ?? string.Empty,
                Comment = string.Empty
            };
        }

        /// <summary>
        /// Splits on top-level commas only, so "lower(a), coalesce(b, c)" yields "lower(a)" and
        /// "coalesce(b, c)"; null or empty input gives an empty list.
        /// </summary>
        private static List<string> SplitIndexExpressions(string? indExpr)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(indExpr))
                return result;
            var current = new StringBuilder();
            int parenDepth = 0;
            for (int i = 0; i < indExpr.Length; i++)
            {
                char c = indExpr[i];
                // The depth counter keeps commas inside parentheses as part of the current
                // expression.
                if (c == '(') parenDepth++;
                else if (c == ')') parenDepth--;
                if (c == ',' && parenDepth == 0)
                {
                    string expr = current.ToString().Trim();
                    if (expr.Length > 0)
                        result.Add(expr);
                    current.Clear();
                    // Whitespace and line breaks after a separating comma are skipped so the next
                    // expression does not start with them.
                    while (i + 1 < indExpr.Length && (indExpr[i + 1] == ' ' || indExpr[i + 1] == '\r' || indExpr[i + 1] == '\n'))
                        i++; // skip space/newline after comma
                }
                else
                    current.Append(c);
            }
            string last = current.ToString().Trim();
            if (last.Length > 0)
                result.Add(last);
            return result;
        }

        private static void BuildColumns(PgCatalog pgCatalog, PgClass tableIndexIsOn, PgIndex pgIndex, Index index)
        {
            // IndKey holds space-separated attribute numbers such as "2 0 5", and a null value
            // yields no columns.
            var pgColumnNumbers = pgIndex.IndKey?.Split(" ") ?? new string[0];
            var indExprList = SplitIndexExpressions(pgIndex.IndExpr);
            var pgAttributes = pgCatalog.PgAttributes[tableIndexIsOn.Oid];
            index.Columns = new List<IColumnName>();
            index.IncludedColumns = new List<IColumnName>();
            for (int i = 0; i < pgColumnNumbers.Count(); i++)
            {
                // With IndnKeyAtts 2 and keys "2 0 5", the first two entries are key columns and
                // the third is an included column.
                var columnName = i < pgIndex.IndnKeyAtts ? index.Columns : index.IncludedColumns;
                // A token that is not an integer makes int.Parse throw.
                int attributeNum = int.Parse(pgColumnNumbers[i]);
                // A zero attribute number marks an expression column, and expressions are consumed
                // in order so the nth zero pairs with the nth expression.
                if (attributeNum == 0)
                {
                    if (indExprList.Count > 0)
                    {
                        columnName.Add(new ColumnName()
                        {
                            IsExpression = true,
                            Expression = indExprList[0],
                            Name = indExprList[0]
                        });
                        indExprList.RemoveAt(0);
                    }
                    else
                        throw new Exception($"No matching expression found for index {index.Name} with oid {index.Oid}\n" + pgIndex.IndExpr);
                }
                else
                {
                    // First throws if the table has no attribute with this number.
                    var attribute = pgAttributes.First(a => a.AttNum == attributeNum);
                    columnName.Add(new ColumnName()
                    {
                        Name = attribute.AttName
                    });
                }
            }
        }
    }
}
