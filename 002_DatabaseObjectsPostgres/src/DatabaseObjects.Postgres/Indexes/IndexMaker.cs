/*
 * Builds Index models from V2 catalog rows that already carry names for the index, table, schema,
 * access method and tablespace. BuildColumns walks the key column numbers and splits them into key
 * and included columns at IndnKeyAtts. It resolves each one to an expression, a system column or a
 * named attribute. It then attaches the operator class and sort options found at the same position
 * in IndClass and IndOption. The exclusion definition comes from the caller and is stored as
 * given.
 */
using Catalogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DatabaseObjects.Postgres
{
    public class IndexMaker
    {
        public static IIndex CreateIndex(Catalogs.V2.PgClassIndex pgClassIndex, IDictionary<Oid, List<Catalogs.V2.PgClassIndexAttribute>> indexAttributes, IDictionary<Oid, PgOpClass> oprClasses, string? exclusionDefinition = null)
        {
            var index = new Index
            {
                Name = pgClassIndex.IndexName,
                Oid = pgClassIndex.Oid.Value,
                SchemaName = pgClassIndex.SchemaName,
                IsUnique = pgClassIndex.IndIsUnique,
                IsImmediate = pgClassIndex.IndImmediate,
                IsExclusion = pgClassIndex.IndIsExclusion,
                AccessMethod = pgClassIndex.AccessMethodName,
                TableName = pgClassIndex.TableName,
                Tablespace = pgClassIndex.TableSpace,
                Predicate = CheckExpressionNormalizer.NormalizeLiveExpression(pgClassIndex.IndPred) ?? string.Empty,
                Comment = pgClassIndex.Comment ?? string.Empty,
                ExclusionDefinition = exclusionDefinition ?? string.Empty
            };
            // Columns are built last, because BuildColumns' error message uses the index name and
            // OID set above.
            BuildColumns(pgClassIndex, index, indexAttributes, oprClasses);
            return index;
        }

        /// <summary>
        /// Same splitting as IndexFactory: commas inside parentheses do not split, parts are
        /// trimmed and empty parts dropped.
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
                if (c == '(') parenDepth++;
                else if (c == ')') parenDepth--;
                if (c == ',' && parenDepth == 0)
                {
                    string expr = current.ToString().Trim();
                    if (expr.Length > 0)
                        result.Add(expr);
                    current.Clear();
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

        private static void BuildColumns(Catalogs.V2.PgClassIndex pgClassIndex, Index index, IDictionary<Oid, List<Catalogs.V2.PgClassIndexAttribute>> pgIndexAttributes, IDictionary<Oid, PgOpClass> oprClasses)
        {
            var pgColumnNumbers = pgClassIndex.IndKey?.Split(" ") ?? new string[0];
            var pgOprClasses = pgClassIndex.IndClass?.Split(" ") ?? new string[0];
            var pgOptions = pgClassIndex.IndOption?.Split(" ") ?? new string[0];
            var indExprList = SplitIndexExpressions(pgClassIndex.IndExpr);
            // An index with no attribute entries gets an empty list, so any positive column number
            // then fails in the First lookup below.
            var pgAttributes = pgIndexAttributes.ContainsKey(pgClassIndex.Oid) ? pgIndexAttributes[pgClassIndex.Oid] : new List<Catalogs.V2.PgClassIndexAttribute>();
            index.Columns = new List<IColumnName>();
            index.IncludedColumns = new List<IColumnName>();
            for (int i = 0; i < pgColumnNumbers.Count(); i++)
            {
                // Positions before IndnKeyAtts are key columns and the rest are INCLUDE columns.
                // Example: IndKey '2 3 5' with IndnKeyAtts 2 puts columns 2 and 3 in Columns and 5
                // in IncludedColumns.
                var columnName = i < pgClassIndex.IndnKeyAtts ? index.Columns : index.IncludedColumns;
                int attributeNum = int.Parse(pgColumnNumbers[i]);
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
                        throw new Exception($"No matching expression found for index {index.Name} with oid {index.Oid}\n" + pgClassIndex.IndExpr);
                }
                else if (attributeNum < 0)
                {
                    // Every negative attribute number is recorded under the name oid.
                    columnName.Add(new ColumnName()
                    {
                        Name = "oid"
                    });
                } // System column... 
                else
                {
                    var attribute = pgAttributes.First(a => a.AttNum == attributeNum);
                    columnName.Add(new ColumnName()
                    {
                        Name = attribute.AttName
                    });
                    // get op class if set
                    if (pgOprClasses.Count() > i)
                    {
                        // IndClass holds one operator class OID per position. A default class is
                        // stored as an empty name, so only non-default classes show up.
                        var oprClassOid = new Oid(uint.Parse(pgOprClasses[i]));
                        if (oprClasses.ContainsKey(oprClassOid))
                        {
                            var oprClass = oprClasses[oprClassOid];
                            columnName.Last().OperatorClassName = oprClass.OpcDefault ? string.Empty : oprClass.OpcName;
                        }
                    }
                }
                // nulls first nulls last asc desc
                if(columnName.Count > 0 && i < pgOptions.Length && short.TryParse(pgOptions[i], out short opt))
                {
                    // Bit 0x0001 marks descending order and 0x0002 nulls first, applied to
                    // whichever column was just added, expressions included. Example: option 3
                    // sets both flags, and 0 sets neither.
                    var columnNameLast = columnName.Last();
                    columnNameLast.IsDescending = (opt & 0x0001) != 0;
                    columnNameLast.NullsFirst = (opt & 0x0002) != 0;
                }    
            }
        }
    }
}
