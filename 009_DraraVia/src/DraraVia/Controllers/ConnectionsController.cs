/*
 * Serves a REST API for stored database connection details: list, read, create, edit and delete
 * through the context, plus testing a connection, listing its databases and schemas, and creating
 * a database. Create and edit are refused unless the licence service reports an active licence.
 * Scripts folder creation runs as a Hangfire background job. The request creates a task and
 * enqueues CreateScriptsFolderJob, then answers 202 with the GetTask route for the returned
 * Hangfire job id. The job sends progress messages to the task and reads its status to detect
 * cancellation. Lookups by id go through FindConnectionDetails, and the endpoints turn a missing
 * match into 404.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using DraraVia.Models;
using DraraVia.Services;
using System;
using System.Linq;

namespace DraraVia.Controllers
{
    /// <summary>
    /// [controller] resolves to "Connections", so every action below is under api/Connections.
    /// </summary>
    [Route("api/[controller]")]
    public class ConnectionsController : Controller
    {
        /// <summary>
        /// Source of the ConnectionDetails set; the Post, Put and Delete endpoints persist through
        /// its SaveChanges.
        /// </summary>
        private readonly PgCompareContext m_Context;
        private readonly IConnectionTester m_ConnectionTester;
        private readonly IDatabaseListGetter m_DatabaseListGetter;
        private readonly Utils.ILicenceService m_LicenceService;
        private readonly ISchemaListGetter m_SchemaListGetter;
        private readonly ISentryLogger m_SentryLogger;

        /// <summary>
        /// All collaborators are injected; three are kept as get-only private properties instead of
        /// fields, which behaves the same.
        /// </summary>
        public ConnectionsController(PgCompareContext context, IConnectionTester connectionTester, IDatabaseListGetter databaseListGetter,
            ISchemaListGetter schemaListGetter, IScriptsFolderCreator scriptsFolderCreator, IScriptsFolderService scriptsFolderService,
            Utils.ILicenceService licenceService, ITaskService taskService, ISentryLogger sentryLogger)
        {
            m_Context = context;
            m_ConnectionTester = connectionTester;
            m_LicenceService = licenceService;
            TaskService = taskService;
            m_SentryLogger = sentryLogger;
            m_DatabaseListGetter = databaseListGetter;
            m_SchemaListGetter = schemaListGetter;
            ScriptsFolderCreator = scriptsFolderCreator;
            ScriptsFolderService = scriptsFolderService;
        }

        private IScriptsFolderCreator ScriptsFolderCreator { get; }

        private IScriptsFolderService ScriptsFolderService { get; }

        private ITaskService TaskService { get; }

        [HttpGet]
        public JsonResult Get()
        {
            var jsonResult = Json(m_Context.ConnectionDetails);
            jsonResult.StatusCode = 200;

            return jsonResult;
        }

        [HttpGet("{id}", Name = "GetConnection")]
        public IActionResult Get(int id)
        {
            var item = FindConnectionDetails(id);

            if (item == null)
            {
                return NotFound();
            }

            var jsonResult = Json(item);
            jsonResult.StatusCode = 200;

            return jsonResult;
        }

        [HttpGet("{id}/test")]
        public IActionResult Test(int id)
        {
            var item = FindConnectionDetails(id);

            if (item == null)
            {
                return NotFound();
            }

            // The response is 200 whether or not the test succeeds; failure is reported only
            // through TestSuccessful and ErrorMessage.
            var result = m_ConnectionTester.TestConnection(item);
            var jsonResult = Json(new { TestSuccessful = result.TestSuccessful, ErrorMessage = result.ErrorMessage });
            m_SentryLogger.Log("Connection tested");
            jsonResult.StatusCode = 200;
            return jsonResult;
        }

        [HttpPost("{id}/createScriptsFolder")]
        public IActionResult CreateScriptsFolder(int id, [FromBody] FolderOptions scriptsFolderOptions)
        {
            var taskId = StartCreateScriptsFolderJob(id, scriptsFolderOptions.Directory);

            // Returns 202 with an empty body and a Location built from the GetTask route and the
            // id returned by StartCreateScriptsFolderJob.
            return AcceptedAtRoute("GetTask", new { id = taskId }, new { });
        }

        /// <summary>
        /// Order matters: the task must exist and be tagged as a ScriptsFolder resource before the
        /// job is enqueued, because the job looks it up by id; the job id is linked to the task
        /// once Enqueue returns it.
        /// </summary>
        private string StartCreateScriptsFolderJob(int connectionId, string scriptsFolderLocation)
        {
            var task = TaskService.CreateTask();
            task.ResourceType = ResourceType.ScriptsFolder;
            m_SentryLogger.Log("Creating scripts folder");
            TaskService.AddProgressMessage(task.Id, "Creating scripts folder");
            // Hangfire records the method and these argument values and runs the job later on a
            // worker, so only task.Id, connectionId and the location carry over, not this
            // request's state.
            var jobId = Hangfire.BackgroundJob.Enqueue(
                () => CreateScriptsFolderJob(task.Id, connectionId, scriptsFolderLocation));
            TaskService.UpdateTaskJobId(task.Id, jobId);

            return jobId;
        }

        /// <summary>
        /// Public so Hangfire can invoke it. The cancel lambda reads task.TaskStatus each time the
        /// creator calls it, letting creation stop once the status becomes Cancelled.
        /// </summary>
        public void CreateScriptsFolderJob(int taskId, int connectionId, string scriptsFolderLocation)
        {
            var task = TaskService.GetTaskById(taskId);
            var item = FindConnectionDetails(connectionId);
            var result = ScriptsFolderCreator.CreateScriptsFolder(item, scriptsFolderLocation, progressMessage => {
                TaskService.AddProgressMessage(task.Id, progressMessage);
            }, () => task.TaskStatus == TaskStatus.Cancelled);

            // Any status other than Cancelled becomes Success; for example a task still marked
            // running ends as Success, while a Cancelled one stays Cancelled.
            task.TaskStatus = task.TaskStatus == TaskStatus.Cancelled ? TaskStatus.Cancelled : TaskStatus.Success;
            if (task.TaskStatus == TaskStatus.Success)
            {
                // The id returned for the created directory becomes the task's ResourceId, so
                // whoever polls the task can find the new scripts folder.
                task.ResourceId = ScriptsFolderService.AddScriptsFolder(result.Directory);
                TaskService.AddProgressMessage(taskId, "Scripts folder created");
                m_SentryLogger.Log("Scripts folder created");
            }
            else
            {
                m_SentryLogger.Log("Scripts folder cancelled");
            }
        }

        /// <summary>
        /// Same as the id-based test, but the details come from the request body and nothing is
        /// stored or looked up.
        /// </summary>
        [HttpPost("test")]
        public IActionResult Test([FromBody] ConnectionDetails connectionDetails)
        {
            var result = m_ConnectionTester.TestConnection(connectionDetails);
            var jsonResult = Json(new { TestSuccessful = result.TestSuccessful, ErrorMessage = result.ErrorMessage });
            m_SentryLogger.Log("Connection tested");
            jsonResult.StatusCode = 200;
            return jsonResult;
        }

        [HttpPost("databases")]
        public IActionResult DatabaseList([FromBody] ConnectionDetails connectionDetails)
        {
            // Works on unsaved details from the body; errors come back in ErrorMessage with status
            // 200.
            var result = m_DatabaseListGetter.GetDatabaseList(connectionDetails);
            var jsonResult = Json(new { Databases = result.Databases, ErrorMessage = result.ErrorMessage });

            jsonResult.StatusCode = 200;

            return jsonResult;
        }

        [HttpGet("{id}/databases")]
        public IActionResult DatabaseList(int id)
        {
            var item = FindConnectionDetails(id);

            if (item == null)
            {
                return NotFound();
            }

            var result = m_DatabaseListGetter.GetDatabaseList(item);
            var jsonResult = Json(new { Databases = result.Databases, ErrorMessage = result.ErrorMessage });

            jsonResult.StatusCode = 200;

            return jsonResult;
        }

        [HttpGet("{id}/{databaseName}/schemas")]
        public IActionResult SchemaList(int id, string databaseName)
        {
            var item = FindConnectionDetails(id);

            if (item == null)
            {
                return NotFound();
            }

            // databaseName comes straight from the route path and is passed to the schema getter
            // as given.
            var result = m_SchemaListGetter.GetSchemaList(item, databaseName);
            var jsonResult = Json(new { Schemas = result.Schemas, ErrorMessage = result.ErrorMessage });

            jsonResult.StatusCode = 200;

            return jsonResult;
        }

        [HttpPost("{id}/databases/create")]
        public IActionResult CreateDatabase(int id, [FromBody] CreateDatabaseRequest request)
        {
            var item = FindConnectionDetails(id);
            if (item == null)
            {
                return NotFound();
            }

            // A null request or null name becomes an empty string, which the check below rejects;
            // surrounding whitespace is removed before validation.
            var name = (request?.DatabaseName ?? "").Trim();
            // 63 is the PostgreSQL identifier length limit. A NUL character cannot appear in a
            // PostgreSQL identifier.
            if (string.IsNullOrEmpty(name) || name.Length > 63 || name.Contains('\0'))
            {
                return BadRequest(new { ErrorMessage = "Invalid database name" });
            }

            // Doubles embedded quotes and wraps the name in quotes, so it is kept as one
            // case-sensitive identifier; e.g. my"db becomes "my""db".
            var quotedIdentifier = "\"" + name.Replace("\"", "\"\"") + "\"";
            try
            {
                // Connects using the stored details with "postgres" passed to ToConnectionString,
                // since the new database does not exist yet.
                var connectionString = item.ToConnectionString("postgres");
                using var connection = new NpgsqlConnection(connectionString);
                connection.Open();
                using var cmd = new NpgsqlCommand("CREATE DATABASE " + quotedIdentifier, connection);
                cmd.ExecuteNonQuery();
                return Ok(new { DatabaseName = name });
            }
            catch (Exception e)
            {
                // Failures are reported as 200 with ErrorMessage, matching the shape the list and
                // test endpoints use.
                return Ok(new { ErrorMessage = e.Message });
            }
        }

        /// <summary>
        /// Returns null when no stored connection has this id; the endpoints that call it turn that
        /// into 404.
        /// </summary>
        private ConnectionDetails? FindConnectionDetails(int id)
        {
            return m_Context.ConnectionDetails.FirstOrDefault(t => t.Id == id);
        }

        [HttpPost]
        public IActionResult Post([FromBody] ConnectionDetails connection)
        {
            // The licence is checked on every create, so an inactive licence gives 400 even for
            // valid input.
            if (!ModelState.IsValid || connection == null || !m_LicenceService.GetLicenceInfo().LicenceActive)
            {
                return BadRequest();
            }

            m_Context.ConnectionDetails.Add(connection);
            m_Context.SaveChanges();
            m_SentryLogger.Log("Connection created");
            // Answers 201 with the GetConnection route for connection.Id as it stands after
            // SaveChanges, and the saved entity as body.
            return CreatedAtRoute("GetConnection", new { id = connection.Id }, connection);
        }

        [HttpPut("{id}")]
        public IActionResult Put(int id, [FromBody] ConnectionDetails connection)
        {
            // The body's Id must equal the route id; a mismatch is a 400, not a 404.
            if (!ModelState.IsValid || connection == null || connection.Id != id || !m_LicenceService.GetLicenceInfo().LicenceActive)
            {
                return BadRequest();
            }

            var currentConnectionDetails = m_Context.ConnectionDetails.FirstOrDefault(t => t.Id == id);

            if (currentConnectionDetails == null)
            {
                return NotFound();
            }

            // Only these seven fields are copied onto the tracked entity; its Id and any other
            // properties keep their stored values.
            currentConnectionDetails.Name = connection.Name;
            currentConnectionDetails.Host = connection.Host;
            currentConnectionDetails.Database = connection.Database;
            currentConnectionDetails.Username = connection.Username;
            currentConnectionDetails.Password = connection.Password;
            currentConnectionDetails.Port = connection.Port;
            currentConnectionDetails.CertFile = connection.CertFile;

            m_Context.ConnectionDetails.Update(currentConnectionDetails);
            m_Context.SaveChanges();
            m_SentryLogger.Log("Connection edited");
            var jsonResult = Json(currentConnectionDetails);
            jsonResult.StatusCode = 200;
            return jsonResult;
        }

        [HttpDelete("{id}")]
        public IActionResult Delete(int id)
        {
            var connection = FindConnectionDetails(id);

            if (connection == null)
            {
                return NotFound();
            }

            // Delete has no licence check, unlike create and edit; a missing id gives 404 before
            // anything is removed.
            m_Context.ConnectionDetails.Remove(connection);
            m_Context.SaveChanges();
            m_SentryLogger.Log("Connection deleted");
            return Ok();
        }
    }
}
