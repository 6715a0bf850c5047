/*
 * Finds tables that were renamed between compared databases by running raw SQL against the
 * ComparisonModels table over the connection of the Entity Framework context. GetRenamedInfo looks
 * up one X table by oid, schema and name in other comparison results, while GetRenamedObjects runs
 * a self-join once and keeps the rows in RenamedObjects for later calls. The optional comparison
 * model passed to the constructor narrows what GetRenamedObjects returns. Both methods open the
 * shared connection when it is not already open and never close it.
 */
using Catalogs;
using Microsoft.EntityFrameworkCore;
using DraraVia.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace DraraVia.Controllers
{
    class ComparisonModelsQuerier : ScriptPlanning.IComparisonModelsQuerier
    {
        private PgCompareContext pgContext;
        private readonly DraraVia.Models.ComparisonModel comparisonModel;

        public int ProjectId { get; }
        public int ComparisonResultId { get; }

        /// <summary>
        /// Cache filled on the first call to GetRenamedObjects; null means the query has not run
        /// yet for this instance.
        /// </summary>
        private List<ScriptPlanning.RenamedObject> RenamedObjects { get; set; }

        /// <summary>
        /// When comparisonModel is left null, GetRenamedObjects returns every cached rename without
        /// filtering.
        /// </summary>
        public ComparisonModelsQuerier(PgCompareContext pgContext, int projectId, int comparisonResultId, ComparisonModel comparisonModel=null)
        {
            this.pgContext = pgContext;
            ProjectId = projectId;
            ComparisonResultId = comparisonResultId;
            this.comparisonModel = comparisonModel;
        }

        /// <summary>
        /// Returns the first row where the same X oid appears as a table under a different name in
        /// another comparison result, or null when there is none.
        /// </summary>
        public ScriptPlanning.RenamedObject GetRenamedInfo(string XName, string XSchema, Oid XOid)
        {
            var conn = pgContext.Database.GetDbConnection();
            using (var command = conn.CreateCommand())
            {
                // The oid and ComparisonResultId are interpolated as numbers, while schema and
                // name go through parameters. Rows with status 'Only in X' are skipped because
                // they carry no Y side to report as the old name.
                command.CommandText = $"SELECT @xSchema as XSchema, @xName as XName, {XOid.Value} as XOid, cm.YSchema as YSchema, cm.Name as YName, cm.Y as YOid FROM ComparisonModels cm " +
                    $"WHERE cm.X = {XOid.Value} AND cm.DifferenceObjectType = 'Table' AND cm.Name != @xName " +
                    $"AND cm.XSchema = @xSchema AND cm.Status != 'Only in X' AND cm.ComparisonResultId != {ComparisonResultId}";

                var schemaParameter = command.CreateParameter();
                schemaParameter.ParameterName = "@xSchema";
                // A null schema or name is sent as an empty string, so it matches only rows that
                // store an empty value.
                schemaParameter.Value = XSchema ?? string.Empty;
                command.Parameters.Add(schemaParameter);

                var nameParameter = command.CreateParameter();
                nameParameter.ParameterName = "@xName";
                nameParameter.Value = XName ?? string.Empty;
                command.Parameters.Add(nameParameter);

                // The method opens the connection only when needed and leaves it open afterwards.
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (var reader = command.ExecuteReader())
                {
                    // Only the first row is read; with no ORDER BY, the database decides which row
                    // wins when several match.
                    if (reader.Read())
                    {
                        var result = new ScriptPlanning.RenamedObject()
                        {
                            XOid = new Oid(Convert.ToUInt32(reader["XOid"])),
                            YOid = new Oid(Convert.ToUInt32(reader["YOid"])),
                            XSchema = reader["XSchema"] as string,
                            YSchema = reader["YSchema"] as string,
                            XName = reader["XName"] as string,
                            YName = reader["YName"] as string
                        };
                        return result;
                    }
                }
            }
            return null;
        }

        public List<ScriptPlanning.RenamedObject> GetRenamedObjects()
        {
            // The query runs once per instance, so later calls do not see rows added after the
            // first call.
            if (RenamedObjects == null)
            {
                var conn = pgContext.Database.GetDbConnection();

                var result = new List<ScriptPlanning.RenamedObject>();
                using (var command = conn.CreateCommand())
                {
                    // cm is a table found only in X, cm2 is the same X oid in another comparison
                    // where it was matched under cm2.Name, and cm3 is the 'Only in Y' table with
                    // that name in cm's comparison. For example, oid 100 is 'orders_v2' only in X
                    // in result 5, 'orders' matched in result 3, and 'orders' is only in Y in
                    // result 5, which yields new 100/orders_v2 and old cm3.Y/orders. DISTINCT
                    // drops repeats when several cm2 rows match.
                    command.CommandText = @"SELECT DISTINCT cm.X as new_oid, cm.Name as new_name, cm.XSchema as new_schema, cm3.Y as old_oid, cm3.Name as old_name, cm3.YSchema as old_schema FROM ComparisonModels cm " +
                "INNER JOIN ComparisonModels cm2 ON cm.X = cm2.X AND cm.DifferenceObjectType = cm2.DifferenceObjectType " +
                "AND cm.ComparisonResultId != cm2.ComparisonResultId " +
                "INNER JOIN ComparisonModels cm3 ON cm3.Name = cm2.Name " +
                "AND cm3.DifferenceObjectType = cm2.DifferenceObjectType AND cm3.ComparisonResultId = cm.ComparisonResultId " +
                "WHERE cm.DifferenceObjectType = 'Table' AND cm.Status = 'Only in X' AND cm2.Status != 'Only in X'  AND cm3.Status = 'Only in Y'" +
                (ProjectId > 0
                    ? " AND cm.ComparisonResultId IN (SELECT Id FROM Comparisons WHERE ProjectId = " + ProjectId + ")" +
                      " AND cm2.ComparisonResultId IN (SELECT Id FROM Comparisons WHERE ProjectId = " + ProjectId + ")"
                    : "");
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var renamedObject = new ScriptPlanning.RenamedObject()
                            {
                                XOid = new Catalogs.Oid(Convert.ToUInt32(reader["new_oid"])),
                                XName = reader["new_name"] as string,
                                XSchema = reader["new_schema"] as string,
                                YOid = new Catalogs.Oid(Convert.ToUInt32(reader["old_oid"])),
                                YName = reader["old_name"] as string,
                                YSchema = reader["old_schema"] as string,
                            };
                            result.Add(renamedObject);
                        }
                    }
                }
                this.RenamedObjects = result;
            }

            // X takes precedence over Y when both are set. Filtered results are new lists, but the
            // unfiltered path returns the cached list itself.
            if (comparisonModel != null)
            {
                if (comparisonModel.X != null)
                {
                    return this.RenamedObjects.Where(r => r.XOid.Value == comparisonModel.X).ToList();
                }
                if (comparisonModel.Y != null)
                {
                    return this.RenamedObjects.Where(r => r.YOid.Value == comparisonModel.Y).ToList();
                }
            }
            return this.RenamedObjects;
        }
    }
}
