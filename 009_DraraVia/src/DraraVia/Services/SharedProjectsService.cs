/*
 * Talks to a remote shared-projects HTTP API through one HttpClient, reading shared projects,
 * their comparisons and per-comparison difference lists as JSON, and posting or deleting shared
 * projects and comparisons. Difference lists are cached in a static two-level dictionary, and
 * every script method reads them through GetComparisonDifferences. Each script method picks one
 * difference entry, deserializes its SerializedComparison into a ComparisonDto, converts it to a
 * comparison, and hands it or its objects to the create- or change-script creator before
 * formatting. All HTTP calls block on .Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Catalogs;
using Comparing;
using Comparing.ComparableDatabaseObjects.Postgres;
using Comparison;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using Newtonsoft.Json;
using DraraVia.Dto;
using DraraVia.Models;
using DraraVia.Startup;
using ScriptingOptions = Scripting.Statements.Create.Table.ScriptingOptions;
using ScriptPlanning;
using Utils;

namespace DraraVia.Services
{
    public class SharedProjectsService : ISharedProjectsService
    {
        /// <summary>
        /// One client serves every request, so the licence headers added in the constructor travel
        /// with all calls.
        /// </summary>
        private readonly HttpClient httpClient;

        public SharedProjectsService(ILicenceService licenceService, IChangeScriptCreator changeScriptCreator,
            Scripting.Formatting.IScriptFormatter scriptFormatter, ICreateScriptCreator createScriptCreator,
            string sharedProjectsServerUrl = null)
        {
            // HTTPS_PROXY wins over HTTP_PROXY, and HTTP_PROXY is read only when HTTPS_PROXY is
            // unset.
            var proxyUrl = Environment.GetEnvironmentVariable("HTTPS_PROXY") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");

            // An empty or whitespace-only proxy value counts as no proxy, and a plain client is
            // built instead.
            if (!string.IsNullOrWhiteSpace(proxyUrl))
            {
                var proxy = new System.Net.WebProxy(proxyUrl);
                var handler = new HttpClientHandler
                {
                    Proxy = proxy,
                    UseProxy = true
                };
                httpClient = new HttpClient(handler);
            }
            else
            {
                httpClient = new HttpClient();
            }

            // The services must be assigned before SetHeaders runs, because it reads
            // LicenceService and would otherwise see null.
            LicenceService = licenceService;
            ChangeScriptCreator = changeScriptCreator;
            ScriptFormatter = scriptFormatter;
            CreateScriptCreator = createScriptCreator;

            // Request URLs are built by appending paths to this base, so it must end with a slash,
            // as the built-in fallback does.
            SharedProjectsServerUrl = sharedProjectsServerUrl ?? "http://localhost:5000/api/";

            SetHeaders();
        }

        /// <summary>
        /// Adds Machine and LicenceKey default headers, sending an empty string when the licence
        /// JWT is null. Add appends rather than replaces, so calling this twice without
        /// ClearHeaders would send each header twice.
        /// </summary>
        private void SetHeaders()
        {
            var licenceInfo = LicenceService.GetLicenceInfo();
            httpClient.DefaultRequestHeaders.Add("Machine", licenceInfo.MachineId);
            httpClient.DefaultRequestHeaders.Add("LicenceKey", licenceInfo.LicenceJwt ?? string.Empty);
        }

        /// <summary>
        /// Removes every default header, licence ones included, so SetHeaders has to run again
        /// before requests carry them.
        /// </summary>
        private void ClearHeaders()
        {
            httpClient.DefaultRequestHeaders.Clear();
        }

        private ILicenceService LicenceService { get; }
        public IChangeScriptCreator ChangeScriptCreator { get; }
        public Scripting.Formatting.IScriptFormatter ScriptFormatter { get; }
        public ICreateScriptCreator CreateScriptCreator { get; }
        private string SharedProjectsServerUrl { get; }


        /// <summary>
        /// Static, so all instances share it for the process lifetime. The outer key is the project
        /// token and the inner key the comparison id. No code in this class removes entries, so a
        /// list is fetched at most once per pair.
        /// </summary>
        private static Dictionary<string, Dictionary<int, List<ComparisonModel>>> m_ComparisonModelCache =
            new Dictionary<string, Dictionary<int, List<ComparisonModel>>>();

        public List<ComparisonModel> GetComparisonDifferences(string projectToken, int comparisonId)
        {
            // A cache hit returns the stored list itself, not a copy.
            if (m_ComparisonModelCache.ContainsKey(projectToken) &&
                m_ComparisonModelCache[projectToken].ContainsKey(comparisonId))
            {
                return m_ComparisonModelCache[projectToken][comparisonId];
            }

            // A failed request or non-success status throws out of .Result as an
            // AggregateException, and nothing is cached for that pair.
            var comparisonDifferencesJson = httpClient.GetStringAsync(
                SharedProjectsServerUrl + "projects/" + projectToken + "/comparisons/" + comparisonId.ToString() +
                "/differences").Result;
            var comparisonsWithDifferences =
                JsonConvert.DeserializeObject<List<ComparisonModel>>(comparisonDifferencesJson);

            // The first comparison fetched for a token creates that token's inner dictionary.
            if (!m_ComparisonModelCache.ContainsKey(projectToken))
            {
                m_ComparisonModelCache[projectToken] = new Dictionary<int, List<ComparisonModel>>();
            }

            // The indexer overwrites any entry already stored for this comparison id.
            m_ComparisonModelCache[projectToken][comparisonId] = comparisonsWithDifferences;

            return comparisonsWithDifferences;
        }

        /// <summary>
        /// Selects the difference by its X and Y oid pair. The comparison uses lifted uint?
        /// equality, so a null argument matches only entries whose matching side is also null.
        /// </summary>
        public object GetComparisonDifferenceCreateScript(string projectToken, int comparisonId,
            uint? xOid, uint? yOid)
        {
            var comparisonsWithDifferences = GetComparisonDifferences(projectToken, comparisonId);
            var comparisonsWithDifference = comparisonsWithDifferences.Where(c => c.X == xOid && c.Y == yOid)
                .FirstOrDefault();
            // Uses the model's shared serializer settings, then converts the DTO into a comparison
            // whose XObject and YObject feed the create scripts.
            var comparison =
                JsonConvert.DeserializeObject<ComparisonDto>(comparisonsWithDifference.SerializedComparison,
                    ComparisonModel.SerializationSettings).ToComparison();

            var xCreateScript = GetCreateScript(comparison.XObject);
            var yCreateScript = GetCreateScript(comparison.YObject);

            // Each script is an empty string when that side's object is null.
            return new {xScript = xCreateScript, yScript = yCreateScript};
        }

        public object GetComparisonDifferenceChangeScript(string projectToken, int comparisonId,
            int differenceId)
        {
            var comparisonsWithDifferences = GetComparisonDifferences(projectToken, comparisonId);
            var comparisonsWithDifference = comparisonsWithDifferences.Where(c => c.Id == differenceId).FirstOrDefault();
            var comparison =
                JsonConvert.DeserializeObject<ComparisonDto>(comparisonsWithDifference.SerializedComparison,
                    ComparisonModel.SerializationSettings).ToComparison();
            // Scripts from source to target with an empty PgDepend list and default options, then
            // formats the result and renders it as text with a null argument.
            var script = ChangeScriptCreator.CreateChangeScript(comparison, ScriptPlanning.ScriptingDirection.SourceToTarget,
                new List<PgDepend>(), new ScriptingOptions());
            var changeScript = ScriptFormatter.Format(script).ScriptText(null);

            return changeScript;
        }

        /// <summary>
        /// Works like the oid-based overload, but selects the difference by its Id.
        /// </summary>
        public object GetComparisonDifferenceCreateScript(string projectToken, int comparisonId,
            int differenceId)
        {
            var comparisonsWithDifferences = GetComparisonDifferences(projectToken, comparisonId);
            var comparisonsWithDifference =
                comparisonsWithDifferences.Where(c => c.Id == differenceId).FirstOrDefault();
            var comparison =
                JsonConvert.DeserializeObject<ComparisonDto>(comparisonsWithDifference.SerializedComparison,
                    ComparisonModel.SerializationSettings).ToComparison();

            var xCreateScript = GetCreateScript(comparison.XObject);
            var yCreateScript = GetCreateScript(comparison.YObject);

            return new {xScript = xCreateScript, yScript = yCreateScript};
        }

        /// <summary>
        /// A null object yields an empty string. Otherwise it builds a create script with default
        /// options and returns the formatter's result.
        /// </summary>
        private string GetCreateScript(INameable objectToScript)
        {
            if (objectToScript == null)
            {
                return string.Empty;
            }

            var createScript = CreateScriptCreator.CreateChangeScript(new ScriptingOptions(), objectToScript);
            return ScriptFormatter.Format(createScript);
        }

        /// <summary>
        /// Unlike the difference lists, comparisons are fetched fresh on each call and returned
        /// newest first by CreatedAt.
        /// </summary>
        public List<ComparisonResult> GetComparisons(string projectToken)
        {
            var comparisonsJson = httpClient.GetStringAsync(SharedProjectsServerUrl + "projects/" + projectToken + "/comparisons").Result;
            var comparisons = JsonConvert.DeserializeObject<List<ComparisonResult>>(comparisonsJson);
            return comparisons.OrderByDescending(c => c.CreatedAt).ToList();
        }

        /// <summary>
        /// Any failure, whether network, HTTP status or JSON, turns into a null result instead of
        /// an exception.
        /// </summary>
        public SharedProject GetProject(string projectToken)
        {
            try
            {
                var projectJson = httpClient.GetStringAsync(SharedProjectsServerUrl + "projects/" + projectToken).Result;
                var project = JsonConvert.DeserializeObject<SharedProject>(projectJson);
                return project;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends one blocking request per token, in order. Failed lookups are dropped, so the
        /// result keeps token order but can be shorter than the input.
        /// </summary>
        public List<SharedProject> GetProjects(List<string> sharedProjectsTokens)
        {
            var projects = sharedProjectsTokens.Select(t => GetProject(t)).ToList();
            return projects.Where(p => p != null).ToList();
        }

        /// <summary>
        /// Returns false for a project not marked as shared and true otherwise.
        /// </summary>
        public bool TryUpdateProject(Project project)
        {
            if (!project.IsShared)
            {
                return false;
            }

            try
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The token is cleared and SharedAt is reset to DateTime.MinValue only after the server
        /// reports success.
        /// </summary>
        public bool StopSharingProject(Project project)
        {
            if (!project.IsShared)
            {
                return false;
            }

            try
            {
                var response = httpClient.DeleteAsync(SharedProjectsServerUrl + "projects/" + project.SharedProjectToken)
                    .Result;
                if (response.IsSuccessStatusCode)
                {
                    project.SharedProjectToken = null;
                    project.SharedAt = DateTime.MinValue;
                    return true;
                }

                // On a non-success status the project is left unchanged.
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false without contacting the server when the project is not shared. It also
        /// returns false when building or sending the request throws.
        /// </summary>
        public bool ShareComparison(Project project, ComparisonResult comparison, IEnumerable<ComparisonModel> differences)
        {
            if (!project.IsShared)
            {
                return false;
            }

            try
            {
                var form = new MultipartFormDataContent();
                // Serializes only the listed comparison properties under "comparison", next to the
                // full "differences" collection.
                var comparisonJson =
                    JsonConvert.SerializeObject(new
                    {
                        comparison = new
                        {
                            comparison.CreatedAt,
                            comparison.Duration,
                            comparison.Id,
                            comparison.IsSingleSchemaComparison,
                            comparison.Status,
                            comparison.ProjectId,
                            comparison.XDatabaseName,
                            comparison.XSchemaName,
                            comparison.YDatabaseName,
                            comparison.YSchemaName
                        },
                        differences
                    });
                // Sends the JSON as a single multipart part whose name and file name are both
                // "comparison".
                form.Add(new StringContent(comparisonJson), "comparison", "comparison");
                var response = httpClient.PostAsync(SharedProjectsServerUrl + "projects/" + project.SharedProjectToken + "/comparisons",
                    form).Result;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the shared comparison by its Id under the project's token. Any exception yields
        /// false.
        /// </summary>
        public bool StopSharingComparison(Project project, ComparisonResult comparison)
        {
            try
            {
                var response = httpClient.DeleteAsync(SharedProjectsServerUrl + "projects/" + project.SharedProjectToken + "/comparisons/" + comparison.Id.ToString()).Result;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies a project's name and its X and Y database and schema selections into a flat
        /// object.
        /// </summary>
        private class ShareProjectDTO
        {
            public ShareProjectDTO(Project project)
            {
                Name = project.Name;
                XDatabaseToCompare = project.XDatabaseToCompare;
                YDatabaseToCompare = project.YDatabaseToCompare;
                XSchemaToCompare = project.XSchemaToCompare;
                YSchemaToCompare = project.YSchemaToCompare;
            }

            public string Name { get; set; }
            public string XDatabaseToCompare { get; set; }
            public string XSchemaToCompare { get; set; }
            public string YDatabaseToCompare { get; set; }
            public string YSchemaToCompare { get; set; }
        }
    }
}
